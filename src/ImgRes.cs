/*
 * Holds the app's icon bitmaps as static fields, each built from a relative URI under
 * res/images/color. They are created together the first time any member of the class is used, and
 * are then shared by every page that reads them.
 */
using System.Windows.Media.Imaging;
using System;

namespace Simple_Recorder
{
    public static class ImgRes
    {
        public static BitmapImage recordImage = new BitmapImage(new Uri("res/images/color/microphone2.png", UriKind.RelativeOrAbsolute));
        public static BitmapImage playImage = new BitmapImage(new Uri("res/images/color/play.png", UriKind.RelativeOrAbsolute));
        public static BitmapImage stopImage = new BitmapImage(new Uri("res/images/color/stop.png", UriKind.RelativeOrAbsolute));
        public static BitmapImage deleteImage = new BitmapImage(new Uri("res/images/color/delete.png", UriKind.RelativeOrAbsolute));
        public static BitmapImage listImage = new BitmapImage(new Uri("res/images/color/list.png", UriKind.RelativeOrAbsolute));
        public static BitmapImage speakerImage = new BitmapImage(new Uri("res/images/color/speaker.png", UriKind.RelativeOrAbsolute));
    }
}
