/*
 * Renders the current MainActivity's decor view into a bitmap and returns it as PNG bytes. It
 * returns null when the activity is not a MainActivity or compression reports failure.
 */
using System.IO;
using System.Threading.Tasks;
using Android.Graphics;
using Plugin.CurrentActivity;
using quaveTix.Interfaces;
using quaveTix.UI.Helper;
using Xamarin.Essentials;

namespace quaveTix.Droid.DependencyService
{
    //cannot capture soft keys
    //https://stackoverflow.com/questions/3516137/how-do-i-take-a-screenshot-of-my-own-app-in-android
    public class ScreenshotImpl : IScreenshot
    {
        public async Task<byte[]> CaptureAsync()
        {
            byte[] bitmapData = null;

            if (Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity is MainActivity activity)
            {
                var window = activity.Window;
                var mainView = window?.DecorView;

                if (mainView == null) throw new System.Exception("Window.DecorView is null");

                // Rgb565 stores 2 bytes per pixel without alpha; a 1080×1920 view needs
                // 1080·1920·2 = 4,147,200 bytes.
                var bitmapDef = Bitmap.Config.Rgb565;
                if (bitmapDef == null) throw new System.Exception("Bitmap.Config.Argb8888 is null");

                // Android rejects a zero width or height, so this needs a decor view that has
                // already been laid out.
                Bitmap bitmap = Bitmap.CreateBitmap(mainView.Width, mainView.Height, bitmapDef);
                Logger.WriteLine($"mainView.Width{mainView.Width} mainView.Height{mainView.Height}");


                if (bitmap == null) throw new System.Exception("could not create bitmap");

                Canvas canvas = new Canvas(bitmap);
                // Draws the whole view hierarchy onto the canvas, which writes into the bitmap.
                mainView.Draw(canvas);

                await using (MemoryStream memStream = new MemoryStream())
                {
                    // The quality value of 20 is ignored for PNG, which is lossless.
                    var success = await bitmap.CompressAsync(Bitmap.CompressFormat.Png, 20, memStream);

                    if (success)
                    {
                        bitmapData = memStream.ToArray();
                    }

                    // The native bitmap is released once its bytes have been copied out of the
                    // stream.
                    bitmap.Dispose();
                }
            }

            return bitmapData;
        }
    }
}
