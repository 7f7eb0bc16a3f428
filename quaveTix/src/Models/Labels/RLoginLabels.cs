/*
 * Defines a Realm-persisted record of login-screen text strings that can also be filled from or
 * written to JSON. Each property reads and writes its own private backing field while the object
 * is unmanaged, and the Realm store once the object is managed. The nested RealmHelper creates
 * instances, copies the values held in the backing fields into the store, and reports the objectId
 * primary key. The constructor gives every new instance a fresh GUID key before any other value is
 * set.
 */
using System;
using Newtonsoft.Json;
using Realms;
using Realms.Weaving;

namespace quaveTix.Models.Labels
{
	/// <summary>
	/// With OptIn serialization, Json.NET handles only members marked JsonProperty, so the private
	/// backing fields are never serialized directly and JSON always passes through the public
	/// properties.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	[Preserve(AllMembers = true)]
	[Woven(typeof(RealmHelper))]
	public class RLoginLabels : RealmObject
	{
		/// <summary>
		/// Each backing field holds its property's value only while the object is unmanaged; once
		/// managed, the getter ignores it and reads the store instead.
		/// </summary>
		private string _objectId;

		/// <summary>
		/// The primary key. The constructor fills it, and TryGetPrimaryKeyValue reports it to
		/// Realm.
		/// </summary>
		[PrimaryKey]
		[JsonProperty]
		[Preserve]
		[WovenProperty]
		public string objectId
		{
			get
			{
				// IsManaged decides the source: the store for an object that belongs to a realm,
				// otherwise the local field.
				if (base.IsManaged)
				{
					// The string passed to GetValue must match the property name exactly; renaming
					// the property without changing the string breaks the lookup.
					return (string)base.GetValue("objectId");
				}
				return _objectId;
			}
			set
			{
				// Unmanaged objects raise their own change notification here, because no store
				// exists to raise it.
				if (!base.IsManaged)
				{
					_objectId = value;
					base.RaisePropertyChanged("objectId");
				}
				else
				{
					// The key goes through SetValueUnique rather than SetValue, the call every
					// other property uses.
					base.SetValueUnique("objectId", (RealmValue)value);
				}
			}
		}

		/// <summary>
		/// The properties that follow repeat the objectId pattern, with the managed branch calling
		/// plain SetValue.
		/// </summary>
		private string _welcomemsg;

		[JsonProperty]
		[Preserve]
		[WovenProperty]
		public string welcomemsg
		{
			get
			{
				if (base.IsManaged)
				{
					// A null stored value casts to a null string, so callers must allow for null.
					return (string)base.GetValue("welcomemsg");
				}
				return _welcomemsg;
			}
			set
			{
				if (!base.IsManaged)
				{
					_welcomemsg = value;
					base.RaisePropertyChanged("welcomemsg");
				}
				else
				{
					// Like any write to a managed Realm object, this has to run inside a write
					// transaction.
					base.SetValue("welcomemsg", (RealmValue)value);
				}
			}
		}

		private string _username;

		[JsonProperty]
		[Preserve]
		[WovenProperty]
		public string Username
		{
			get
			{
				if (base.IsManaged)
				{
					return (string)base.GetValue("Username");
				}
				return _username;
			}
			set
			{
				if (!base.IsManaged)
				{
					_username = value;
					base.RaisePropertyChanged("Username");
				}
				else
				{
					// Username is stored under its own name in the store and in JSON; the field
					// name and the property name differ only in case.
					base.SetValue("Username", (RealmValue)value);
				}
			}
		}

		private string _password;

		[JsonProperty]
		[Preserve]
		[WovenProperty]
		public string Password
		{
			get
			{
				if (base.IsManaged)
				{
					return (string)base.GetValue("Password");
				}
				return _password;
			}
			set
			{
				if (!base.IsManaged)
				{
					_password = value;
					base.RaisePropertyChanged("Password");
				}
				else
				{
					// Password is stored as a plain string value like the other properties;
					// nothing in this class transforms it.
					base.SetValue("Password", (RealmValue)value);
				}
			}
		}

		private string _login;

		[JsonProperty]
		[Preserve]
		[WovenProperty]
		public string Login
		{
			get
			{
				if (base.IsManaged)
				{
					return (string)base.GetValue("Login");
				}
				return _login;
			}
			set
			{
				if (!base.IsManaged)
				{
					_login = value;
					base.RaisePropertyChanged("Login");
				}
				else
				{
					base.SetValue("Login", (RealmValue)value);
				}
			}
		}

		/// <summary>
		/// The field name is camel-cased while the property and its store key begin with a capital
		/// letter.
		/// </summary>
		private string _dlgSamLoginErrorSystemOffline;

		[JsonProperty]
		[Preserve]
		[WovenProperty]
		public string DlgSamLoginErrorSystemOffline
		{
			get
			{
				if (base.IsManaged)
				{
					return (string)base.GetValue("DlgSamLoginErrorSystemOffline");
				}
				return _dlgSamLoginErrorSystemOffline;
			}
			set
			{
				if (!base.IsManaged)
				{
					_dlgSamLoginErrorSystemOffline = value;
					base.RaisePropertyChanged("DlgSamLoginErrorSystemOffline");
				}
				else
				{
					base.SetValue("DlgSamLoginErrorSystemOffline", (RealmValue)value);
				}
			}
		}

		private string _loginAdvice;

		[JsonProperty]
		[Preserve]
		[WovenProperty]
		public string loginAdvice
		{
			get
			{
				if (base.IsManaged)
				{
					return (string)base.GetValue("loginAdvice");
				}
				return _loginAdvice;
			}
			set
			{
				if (!base.IsManaged)
				{
					_loginAdvice = value;
					base.RaisePropertyChanged("loginAdvice");
				}
				else
				{
					base.SetValue("loginAdvice", (RealmValue)value);
				}
			}
		}

		private string _usrPassFrmPanDialog;

		[JsonProperty]
		[Preserve]
		[WovenProperty]
		public string usrPassFrmPanDialog
		{
			get
			{
				if (base.IsManaged)
				{
					return (string)base.GetValue("usrPassFrmPanDialog");
				}
				return _usrPassFrmPanDialog;
			}
			set
			{
				if (!base.IsManaged)
				{
					_usrPassFrmPanDialog = value;
					base.RaisePropertyChanged("usrPassFrmPanDialog");
				}
				else
				{
					base.SetValue("usrPassFrmPanDialog", (RealmValue)value);
				}
			}
		}

		private string _usrPassFrmMboxFsMsg;

		[JsonProperty]
		[Preserve]
		[WovenProperty]
		public string usrPassFrmMboxFsMsg
		{
			get
			{
				if (base.IsManaged)
				{
					return (string)base.GetValue("usrPassFrmMboxFsMsg");
				}
				return _usrPassFrmMboxFsMsg;
			}
			set
			{
				if (!base.IsManaged)
				{
					_usrPassFrmMboxFsMsg = value;
					base.RaisePropertyChanged("usrPassFrmMboxFsMsg");
				}
				else
				{
					base.SetValue("usrPassFrmMboxFsMsg", (RealmValue)value);
				}
			}
		}

		private string _usrPassFrmUauthEtxt;

		[JsonProperty]
		[Preserve]
		[WovenProperty]
		public string usrPassFrmUauthEtxt
		{
			get
			{
				if (base.IsManaged)
				{
					return (string)base.GetValue("usrPassFrmUauthEtxt");
				}
				return _usrPassFrmUauthEtxt;
			}
			set
			{
				if (!base.IsManaged)
				{
					_usrPassFrmUauthEtxt = value;
					base.RaisePropertyChanged("usrPassFrmUauthEtxt");
				}
				else
				{
					base.SetValue("usrPassFrmUauthEtxt", (RealmValue)value);
				}
			}
		}

		private string _ssoLoginTitle;

		[JsonProperty]
		[Preserve]
		[WovenProperty]
		public string ssoLoginTitle
		{
			get
			{
				if (base.IsManaged)
				{
					return (string)base.GetValue("ssoLoginTitle");
				}
				return _ssoLoginTitle;
			}
			set
			{
				if (!base.IsManaged)
				{
					_ssoLoginTitle = value;
					base.RaisePropertyChanged("ssoLoginTitle");
				}
				else
				{
					base.SetValue("ssoLoginTitle", (RealmValue)value);
				}
			}
		}

		private string _ssoLoginMessage;

		[JsonProperty]
		[Preserve]
		[WovenProperty]
		public string ssoLoginMessage
		{
			get
			{
				if (base.IsManaged)
				{
					return (string)base.GetValue("ssoLoginMessage");
				}
				return _ssoLoginMessage;
			}
			set
			{
				if (!base.IsManaged)
				{
					_ssoLoginMessage = value;
					base.RaisePropertyChanged("ssoLoginMessage");
				}
				else
				{
					base.SetValue("ssoLoginMessage", (RealmValue)value);
				}
			}
		}

		private string _ssoLoginButton;

		[JsonProperty]
		[Preserve]
		[WovenProperty]
		public string ssoLoginButton
		{
			get
			{
				if (base.IsManaged)
				{
					return (string)base.GetValue("ssoLoginButton");
				}
				return _ssoLoginButton;
			}
			set
			{
				if (!base.IsManaged)
				{
					_ssoLoginButton = value;
					base.RaisePropertyChanged("ssoLoginButton");
				}
				else
				{
					base.SetValue("ssoLoginButton", (RealmValue)value);
				}
			}
		}

		private string _dlgSamLoginErrorInvalidLoginMethod;

		[JsonProperty]
		[Preserve]
		[WovenProperty]
		public string DlgSamLoginErrorInvalidLoginMethod
		{
			get
			{
				if (base.IsManaged)
				{
					return (string)base.GetValue("DlgSamLoginErrorInvalidLoginMethod");
				}
				return _dlgSamLoginErrorInvalidLoginMethod;
			}
			set
			{
				if (!base.IsManaged)
				{
					_dlgSamLoginErrorInvalidLoginMethod = value;
					base.RaisePropertyChanged("DlgSamLoginErrorInvalidLoginMethod");
				}
				else
				{
					base.SetValue("DlgSamLoginErrorInvalidLoginMethod", (RealmValue)value);
				}
			}
		}

		private string _dlgSamLoginErrorMaxLoginAttempts;

		[JsonProperty]
		[Preserve]
		[WovenProperty]
		public string DlgSamLoginErrorMaxLoginAttempts
		{
			get
			{
				if (base.IsManaged)
				{
					return (string)base.GetValue("DlgSamLoginErrorMaxLoginAttempts");
				}
				return _dlgSamLoginErrorMaxLoginAttempts;
			}
			set
			{
				if (!base.IsManaged)
				{
					_dlgSamLoginErrorMaxLoginAttempts = value;
					base.RaisePropertyChanged("DlgSamLoginErrorMaxLoginAttempts");
				}
				else
				{
					base.SetValue("DlgSamLoginErrorMaxLoginAttempts", (RealmValue)value);
				}
			}
		}

		/// <summary>
		/// The field drops the underscore in the property name; the store and JSON key is
		/// login_LegalNotice, not the field name.
		/// </summary>
		private string _loginLegalNotice;

		[JsonProperty]
		[Preserve]
		[WovenProperty]
		public string login_LegalNotice
		{
			get
			{
				if (base.IsManaged)
				{
					return (string)base.GetValue("login_LegalNotice");
				}
				return _loginLegalNotice;
			}
			set
			{
				if (!base.IsManaged)
				{
					_loginLegalNotice = value;
					base.RaisePropertyChanged("login_LegalNotice");
				}
				else
				{
					// Change this key string together with the GetValue key and the property name,
					// or reads and writes will use different keys.
					base.SetValue("login_LegalNotice", (RealmValue)value);
				}
			}
		}

		private string _loginLegalNoticeDesc;

		[JsonProperty]
		[Preserve]
		[WovenProperty]
		public string login_LegalNoticeDesc
		{
			get
			{
				if (base.IsManaged)
				{
					return (string)base.GetValue("login_LegalNoticeDesc");
				}
				return _loginLegalNoticeDesc;
			}
			set
			{
				if (!base.IsManaged)
				{
					_loginLegalNoticeDesc = value;
					base.RaisePropertyChanged("login_LegalNoticeDesc");
				}
				else
				{
					base.SetValue("login_LegalNoticeDesc", (RealmValue)value);
				}
			}
		}

		private string _dlgSamLoginWaringAdminPassword;

		[JsonProperty]
		[Preserve]
		[WovenProperty]
		public string DlgSamLoginWaringAdminPassword
		{
			get
			{
				if (base.IsManaged)
				{
					return (string)base.GetValue("DlgSamLoginWaringAdminPassword");
				}
				return _dlgSamLoginWaringAdminPassword;
			}
			set
			{
				if (!base.IsManaged)
				{
					_dlgSamLoginWaringAdminPassword = value;
					base.RaisePropertyChanged("DlgSamLoginWaringAdminPassword");
				}
				else
				{
					base.SetValue("DlgSamLoginWaringAdminPassword", (RealmValue)value);
				}
			}
		}

		/// <summary>
		/// Every call, including the ones from RealmHelper.CreateInstance and from Json.NET,
		/// assigns a new key first, so a new object never holds a null key.
		/// </summary>
		[Preserve]
		public RLoginLabels()
		{
			// Guid.ToString() uses the default hyphenated 36-character format. A deserialized
			// object keeps this GUID only when the JSON carries no objectId.
			objectId = Guid.NewGuid().ToString();
		}

		/// <summary>
		/// The Woven attribute on the class names this helper, which does the per-type work of
		/// creating instances, copying values and reading the key.
		/// </summary>
		private class RealmHelper : IRealmObjectHelper
		{
			/// <summary>
			/// Returns a fresh unmanaged object that already has its own GUID key.
			/// </summary>
			public RealmObjectBase CreateInstance()
			{
				return new RLoginLabels();
			}

			[Preserve]
			public void CopyToRealm(RealmObjectBase instance, bool update, bool skipDefaults)
			{
				// The cast throws InvalidCastException if the instance is not an RLoginLabels.
				RLoginLabels obj = (RLoginLabels)instance;
				// With skipDefaults false, every field is written, null included. With it true,
				// only non-null fields are written. For example, if _welcomemsg is null and
				// skipDefaults is true, the stored welcomemsg is left as it was.
				if (!skipDefaults || obj._welcomemsg != null)
				{
					obj.welcomemsg = obj._welcomemsg;
				}
				if (!skipDefaults || obj._username != null)
				{
					obj.Username = obj._username;
				}
				if (!skipDefaults || obj._password != null)
				{
					obj.Password = obj._password;
				}
				if (!skipDefaults || obj._login != null)
				{
					obj.Login = obj._login;
				}
				if (!skipDefaults || obj._dlgSamLoginErrorSystemOffline != null)
				{
					obj.DlgSamLoginErrorSystemOffline = obj._dlgSamLoginErrorSystemOffline;
				}
				if (!skipDefaults || obj._loginAdvice != null)
				{
					obj.loginAdvice = obj._loginAdvice;
				}
				if (!skipDefaults || obj._usrPassFrmPanDialog != null)
				{
					obj.usrPassFrmPanDialog = obj._usrPassFrmPanDialog;
				}
				if (!skipDefaults || obj._usrPassFrmMboxFsMsg != null)
				{
					obj.usrPassFrmMboxFsMsg = obj._usrPassFrmMboxFsMsg;
				}
				if (!skipDefaults || obj._usrPassFrmUauthEtxt != null)
				{
					obj.usrPassFrmUauthEtxt = obj._usrPassFrmUauthEtxt;
				}
				if (!skipDefaults || obj._ssoLoginTitle != null)
				{
					obj.ssoLoginTitle = obj._ssoLoginTitle;
				}
				if (!skipDefaults || obj._ssoLoginMessage != null)
				{
					obj.ssoLoginMessage = obj._ssoLoginMessage;
				}
				if (!skipDefaults || obj._ssoLoginButton != null)
				{
					obj.ssoLoginButton = obj._ssoLoginButton;
				}
				if (!skipDefaults || obj._dlgSamLoginErrorInvalidLoginMethod != null)
				{
					obj.DlgSamLoginErrorInvalidLoginMethod = obj._dlgSamLoginErrorInvalidLoginMethod;
				}
				if (!skipDefaults || obj._dlgSamLoginErrorMaxLoginAttempts != null)
				{
					obj.DlgSamLoginErrorMaxLoginAttempts = obj._dlgSamLoginErrorMaxLoginAttempts;
				}
				if (!skipDefaults || obj._loginLegalNotice != null)
				{
					obj.login_LegalNotice = obj._loginLegalNotice;
				}
				if (!skipDefaults || obj._loginLegalNoticeDesc != null)
				{
					obj.login_LegalNoticeDesc = obj._loginLegalNoticeDesc;
				}
				// objectId is not among the copied fields; this method copies only the seventeen
				// non-key properties.
				if (!skipDefaults || obj._dlgSamLoginWaringAdminPassword != null)
				{
					obj.DlgSamLoginWaringAdminPassword = obj._dlgSamLoginWaringAdminPassword;
				}
			}

			/// <summary>
			/// Reads the key through the property, so it returns the stored key for a managed
			/// object and the field value for an unmanaged one.
			/// </summary>
			[Preserve]
			public bool TryGetPrimaryKeyValue(RealmObject instance, out object value)
			{
				RLoginLabels obj = (RLoginLabels)instance;
				value = obj.objectId;
				// Returns true in every case, even if objectId was later set to null.
				return true;
			}

			/// <summary>
			/// The parameterless constructor carries Preserve, keeping it from being removed by the
			/// linker.
			/// </summary>
			[Preserve]
			public RealmHelper()
			{
			}
		}
	}
}
