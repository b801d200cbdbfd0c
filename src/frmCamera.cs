/*
 * A photo dialog that shows camera frames refreshed every 200 ms. The 拍照 button keeps the frame on
 * screen and closes with OK, while 取消 or closing gives Cancel. After the dialog closes, GetImage
 * turns the kept frame into base64 JPEG inside a ResponseData.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using 软件助手;

namespace CameraControlTool
{
    /// <summary>
    /// 拍照窗口：显示摄像头画面，拍照后关闭
    /// </summary>
    public class frmCamera : Form
    {
        private PictureBox picCamera = new PictureBox();
        private Timer timerCamera = new Timer();
        private Image photo;

        public frmCamera()
        {
            Text = "拍照";
            ClientSize = new Size(480, 400);

            picCamera.Dock = DockStyle.Fill;
            picCamera.SizeMode = PictureBoxSizeMode.Zoom;
            // Set now so a picture shows before the first tick; GetFrame may return null, leaving
            // it blank.
            picCamera.Image = Camera.GetFrame();

            Button btnPhoto = new Button();
            btnPhoto.Text = "拍照";
            btnPhoto.Dock = DockStyle.Bottom;
            btnPhoto.Click += btnPhoto_Click;

            Button btnCancel = new Button();
            btnCancel.Text = "取消";
            btnCancel.Dock = DockStyle.Bottom;
            btnCancel.DialogResult = DialogResult.Cancel;
            // CancelButton makes Esc click 取消, whose DialogResult closes a dialog shown with
            // ShowDialog.
            CancelButton = btnCancel;

            Controls.Add(picCamera);
            Controls.Add(btnPhoto);
            Controls.Add(btnCancel);

            // 刷新摄像头画面
            timerCamera.Interval = 200;
            timerCamera.Tick += (sender, e) => picCamera.Image = Camera.GetFrame();
            timerCamera.Start();
            // Stops the refresh so ticks no longer replace the image after the form has closed.
            FormClosed += (sender, e) => timerCamera.Stop();
        }

        private void btnPhoto_Click(object sender, EventArgs e)
        {
            // Keeps the frame shown now; later ticks assign new images to picCamera and leave this
            // reference alone.
            photo = picCamera.Image;
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// 取得拍下的照片
        /// </summary>
        /// <returns></returns>
        public ResponseData GetImage()
        {
            //返回结果
            ResponseData result = new ResponseData();
            result.success = false;

            // photo is null when 拍照 was never clicked or the frame shown at the click was null.
            if (photo == null)
            {
                result.message = "没有拍到照片！";
                return result;
            }

            using (MemoryStream stream = new MemoryStream())
            {
                photo.Save(stream, ImageFormat.Jpeg);
                result.data = Convert.ToBase64String(stream.ToArray());
            }
            result.success = true;
            result.message = "成功！";
            return result;
        }
    }
}
