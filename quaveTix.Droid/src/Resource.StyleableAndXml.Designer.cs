#pragma warning disable 1591

namespace quaveTix.Droid {
	
	
	/// <summary>Resource file for the default Android application.</summary>
    public partial class Resource {

		public partial class Styleable {

			private Styleable() {
			}
		}
		
		public partial class Xml {
			
			// aapt resource value: 0x7f110000
			public const int app_restrictions = 2131886080;
			
			// aapt resource value: 0x7f110001
			public const int file_paths = 2131886081;
			
			// aapt resource value: 0x7f110002
			public const int image_share_filepaths = 2131886082;
			
			// aapt resource value: 0x7f110003
			public const int xamarin_essentials_fileprovider_file_paths = 2131886083;
			
			static Xml() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml() {
			}
		}
	}
}
#pragma warning restore 1591
