#pragma warning disable 1591

namespace quaveTix.Droid {
	
	
	[System.CodeDom.Compiler.GeneratedCode("Xamarin.Android.Build.Tasks", "13.2.0.93")]
	public partial class Resource {
		
		public partial class Attribute
		{
			
			static Attribute()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Attribute()
			{
			}
		}
		
		public class Boolean
		{
			
			// aapt resource value: 0x7f010000
			public const int abc_action_bar_embed_tabs = 2130968576;
			
			// aapt resource value: 0x7f010001
			public const int abc_config_actionMenuItemAllCaps = 2130968577;
			
			// aapt resource value: 0x7f010002
			public const int config_materialPreferenceIconSpaceReserved = 2130968578;
			
			// aapt resource value: 0x7f010003
			public const int enable_system_alarm_service_default = 2130968579;
			
			// aapt resource value: 0x7f010004
			public const int enable_system_foreground_service_default = 2130968580;
			
			// aapt resource value: 0x7f010005
			public const int enable_system_job_service_default = 2130968581;
			
			// aapt resource value: 0x7f010006
			public const int isTablet = 2130968582;
			
			// aapt resource value: 0x7f010007
			public const int is_tablet = 2130968583;
			
			// aapt resource value: 0x7f010008
			public const int largeheap = 2130968584;
			
			// aapt resource value: 0x7f010009
			public const int mtrl_btn_textappearance_all_caps = 2130968585;
			
			// aapt resource value: 0x7f01000a
			public const int workmanager_test_configuration = 2130968586;
			
			static Boolean()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Boolean()
			{
			}
		}
	}
}
#pragma warning restore 1591
