#pragma warning disable 1591

[assembly: global::Android.Runtime.ResourceDesignerAttribute("quaveTix.Droid.Resource", IsApplication=true)]

namespace quaveTix.Droid
{
	
	
	/// <summary>
	///  This partial class contains all the resources
	///  IDs used in this project. 
	/// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.0.93")]
    public partial class Resource
    {
		
        static Resource()
        {
            global::Android.Runtime.ResourceIdManager.UpdateIdValues();
        }

    }
}

#pragma warning restore 1591
