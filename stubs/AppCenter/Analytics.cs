// Stand-in for the Microsoft.AppCenter.Analytics package: the app only passes typeof(Analytics) to
// AppCenter.Start, so this is an empty marker class. Nothing is collected or sent.
namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
    }
}
