// 替身：摄像头。它的画面是环境变量 CAMERA_IMAGE 指向的图片文件，每次取都重新读；没有这个文件就没有画面。
using System;
using System.Drawing;
using System.IO;

namespace CameraControlTool
{
    public static class Camera
    {
        public static Image GetFrame()
        {
            string file = Environment.GetEnvironmentVariable("CAMERA_IMAGE");
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return null;
            }
            return Image.FromStream(new MemoryStream(File.ReadAllBytes(file)));
        }
    }
}
