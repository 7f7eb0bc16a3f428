/*
 * Loads a drawable by name from a fixed package and returns it as PNG bytes. The synchronous
 * method encodes the image at its decoded size. The async one decodes asynchronously and scales to
 * 300×180 before encoding. Both log and rethrow failures, turning Java exceptions into
 * System.Exception that keeps only the message. Both return null when there is no app context or
 * compression reports failure.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Graphics;
using Plugin.CurrentActivity;
using quaveTix.Interfaces;
using quaveTix.UI.Helper;
using Java.Lang;

namespace quaveTix.Droid.DependencyService
{
public class ResourceHelperImpl : IResourceHelper
{
    /// <summary>
    /// resourceName is looked up as a drawable under a fixed package name. GetIdentifier returns 0
    /// when it is not found, which leaves bmp null and raises the not-found exception.
    /// </summary>
    public byte[] GetResourceImage(string resourceName)
    {
        byte[] imageBytes = null;
        try
        {
            //https://blog.xamarin.com/getting-images-from-the-android-resource-folder-for-use-with-xamarin-forms/
            //https://forums.xamarin.com/discussion/76159/nullreferenceexeption-when-accessing-with-image-resource

            var context = CrossCurrentActivity.Current.AppContext;
            if (context != null)
            {
                Bitmap bmp = null;


                //try to retrieve drawable resource id
                var drawableResourceId = context.Resources?.GetIdentifier(
                    resourceName,
                    "drawable",
                    "de.valbera.quavetix");

                // drawableResourceId is an int?, and a null from missing Resources compares false
                // here, so decoding is skipped.
                if (drawableResourceId > 0)
                {
                    //1. try drawable first
                    bmp = BitmapFactory.DecodeResource(context.Resources, drawableResourceId.Value);
                }

                // convert image to bytes
                if (bmp == null)
                {
                    // Thrown inside the try block, so the System.Exception handler below logs it
                    // and rethrows it unchanged.
                    throw new System.Exception("did not found drawable resource");
                }

                using (var stream = new MemoryStream())
                {
                    // PNG is lossless, so the quality value of 100 is ignored by Android.
                    var success = bmp.Compress(Bitmap.CompressFormat.Png, 100, stream);

                    if (success)
                    {
                        //image
                        imageBytes = stream.ToArray();
                    }
                }
            }
        }
        catch (Java.Lang.Exception exception)
        {
            Logger.WriteLine(exception.Message ?? "");
            // Only the Java message survives; the Java exception type and stack trace are not
            // passed on.
            throw new System.Exception(exception.Message);
        }
        catch (System.Exception exception)
        {
            Logger.WriteLine(exception.Message ?? "");
            throw;
        }

        return imageBytes;
    }

    /// <summary>
    /// Same lookup and error handling as GetResourceImage, but the decode and compression steps are
    /// awaited.
    /// </summary>
    public async Task<byte[]> GetResourceImageAsync(string resourceName)
    {
        byte[] imageBytes = null;
        try
        {
            //https://blog.xamarin.com/getting-images-from-the-android-resource-folder-for-use-with-xamarin-forms/
            //https://forums.xamarin.com/discussion/76159/nullreferenceexeption-when-accessing-with-image-resource

            var context = CrossCurrentActivity.Current.AppContext;
            if (context != null)
            {
                Bitmap bmp = null;


                //try to retrieve drawable resource id
                var drawableResourceId = context.Resources?.GetIdentifier(
                    resourceName,
                    "drawable",
                    "de.valbera.quavetix");

                if (drawableResourceId > 0)
                {
                    //1. try drawable first
                    bmp = await BitmapFactory.DecodeResourceAsync(context.Resources, drawableResourceId.Value);
                }

                // convert image to bytes
                if (bmp == null)
                {
                    throw new System.Exception("did not found drawable resource");
                }

                //scale image
                Bitmap scaled = Bitmap.CreateScaledBitmap(bmp, 300, 180, true);


                if (scaled == null)
                {
                    throw new System.Exception("could not scale image");
                }

                await using (var memoryStream = new MemoryStream())
                {
                    var success = await scaled.CompressAsync(Bitmap.CompressFormat.Png, 100, memoryStream);

                    if (success)
                    {
                        //image
                        imageBytes = memoryStream.ToArray();
                    }
                }
            }
        }
        catch (Java.Lang.Exception exception)
        {
            Logger.WriteLine(exception.Message ?? "");
            throw new System.Exception(exception.Message);
        }
        catch (System.Exception exception)
        {
            Logger.WriteLine(exception.Message ?? "");
            throw;
        }

        return imageBytes;
    }
}
}
