/*
 * Creates a titled form, passes its handle to setwinTop, starts WatchTask request handling, then
 * runs the form's message loop.
 */
using System;
using System.Windows.Forms;

namespace 软件助手
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Form form = new Form();
            form.Text = "软件助手";
            new PulicFromFunction().setwinTop(form.Handle);
            new WatchTask().StartHandleRequest();
            Application.Run(form);
        }
    }
}
