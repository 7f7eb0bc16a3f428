// Stand-in for the Microsoft.AppCenter.Crashes package: the app only passes typeof(Crashes) to
// AppCenter.Start, so this is an empty marker class. No crash report is collected or sent.
namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
    }
}
