/*
 * Backs a password change screen. It holds the old, new and confirmation password fields with
 * show/hide toggles and validity flags, plus counts of length, upper case, lower case, digits and
 * special characters checked against minimums. No count, minimum or validity is computed here; all
 * are assigned from outside. Each setter raises change notifications for the derived Text*,
 * Color*, Is*Visible and AreRequirementsPresent properties that depend on it, so bound views
 * refresh. LoadPasswordSettings asks PasswordManager to load its settings and returns only the
 * success flag, and UpdateUser writes the ChangePassword flag on the stored user.
 */
using quaveTix.Core;
using quaveTix.Manager.data;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace quaveTix.UI.ViewModel.Password
{
    public class PasswordChangeViewModel : BaseViewModel
    {
        private string oldPassword;
        private string newPassword;
        private string confirmPassword;
        private bool isOldPasswordVisible;
        private bool isNewPasswordVisible;
        private bool isConfirmPasswordVisible;
        private bool isOldPasswordValid;
        private bool isNewPasswordValid;
        private bool isConfirmPasswordValid;
        /// <summary>
        /// These counts describe the current new password, and the views compare them with the min*
        /// fields below.
        /// </summary>
        private int length;
        private int numUpperCase;
        private int numLowerCase;
        private int numNumbers;
        private int numSpecialCharacters;
        /// <summary>
        /// Minimums for each rule. A minimum of 0 hides that rule's row, and when all five are 0
        /// the requirements section is reported as absent.
        /// </summary>
        private int minLength;
        private int minNumUpperCase;
        private int minNumLowerCase;
        private int minNumNumbers;
        private int minNumSpecialCharacters;

        /// <summary>
        /// Awaits PasswordManager.Instance.LoadSettings and returns only response.Success. Copying
        /// any loaded policy into the Min* properties is not done here.
        /// </summary>
        public async Task<bool> LoadPasswordSettings()
        {
            var response = await PasswordManager.Instance.LoadSettings();
            return response.Success;
        }

        /// <summary>
        /// Creates a new UserManager on each call and does nothing if GetUser returns null. The
        /// flag is changed inside the DBManager write callback rather than directly on the user
        /// object.
        /// </summary>
        public void UpdateUser(bool changePassword)
        {
            var userManager = new UserManager();
            var user = userManager.GetUser();

            if (user != null)
            {
                DBManager.GetInstance().Write(() =>
                {
                    user.ChangePassword = changePassword;
                });
            }
        }

        public string OldPassword
        {
            get { return oldPassword; }
            set
            {
                oldPassword = value;
                RaisePropertyChanged("OldPassword");
            }
        }

        public string NewPassword
        {
            get { return newPassword; }
            set
            {
                newPassword = value;
                RaisePropertyChanged("NewPassword");
            }
        }

        public string ConfirmPassword
        {
            get { return confirmPassword; }
            set
            {
                confirmPassword = value;
                RaisePropertyChanged("ConfirmPassword");
            }
        }

        public bool IsOldPasswordVisible
        {
            get { return isOldPasswordVisible; }
            set
            {
                isOldPasswordVisible = value;
                RaisePropertyChanged("IsOldPasswordVisible");
                // The matching show/hide icon property is computed from this flag, so it is
                // notified alongside it. The same pattern applies to the new and confirmation
                // fields.
                RaisePropertyChanged("ShowHideOldPasswordImageSource");
            }
        }

        public bool IsNewPasswordVisible
        {
            get { return isNewPasswordVisible; }
            set
            {
                isNewPasswordVisible = value;
                RaisePropertyChanged("IsNewPasswordVisible");
                RaisePropertyChanged("ShowHideNewPasswordImageSource");
            }
        }

        public bool IsConfirmPasswordVisible
        {
            get { return isConfirmPasswordVisible; }
            set
            {
                isConfirmPasswordVisible = value;
                RaisePropertyChanged("IsConfirmPasswordVisible");
                RaisePropertyChanged("ShowHideConfirmPasswordImageSource");
            }
        }

        public bool IsOldPasswordValid
        {
            get { return isOldPasswordValid; }
            set
            {
                isOldPasswordValid = value;
                RaisePropertyChanged("IsOldPasswordValid");
            }
        }

        public bool IsNewPasswordValid
        {
            get { return isNewPasswordValid; }
            set
            {
                isNewPasswordValid = value;
                RaisePropertyChanged("IsNewPasswordValid");
                // Also notifies NewPasswordImageSource, which switches between the done and
                // declined icons based on this flag.
                RaisePropertyChanged("NewPasswordImageSource");
            }
        }

        public bool IsConfirmPasswordValid
        {
            get { return isConfirmPasswordValid; }
            set
            {
                isConfirmPasswordValid = value;
                RaisePropertyChanged("IsConfirmPasswordValid");
                RaisePropertyChanged("ConfirmPasswordImageSource");
            }
        }

        public int Length
        {
            get { return length; }
            set
            {
                length = value;
                RaisePropertyChanged("Length");
                RaisePropertyChanged("TextLength");
                // A count change notifies only its own Text and Color properties. The Is*Visible
                // properties depend solely on the minimums, so they are not raised here.
                RaisePropertyChanged("ColorLength");
            }
        }

        public int NumUpperCase
        {
            get { return numUpperCase; }
            set
            {
                numUpperCase = value;
                RaisePropertyChanged("NumUpperCase");
                RaisePropertyChanged("TextUpperCase");
                RaisePropertyChanged("ColorUpperCase");
            }
        }

        public int NumLowerCase
        {
            get { return numLowerCase; }
            set
            {
                numLowerCase = value;
                RaisePropertyChanged("NumLowerCase");
                RaisePropertyChanged("TextLowerCase");
                RaisePropertyChanged("ColorLowerCase");
            }
        }

        public int NumNumbers
        {
            get { return numNumbers; }
            set
            {
                numNumbers = value;
                RaisePropertyChanged("NumNumbers");
                RaisePropertyChanged("TextNumbers");
                RaisePropertyChanged("ColorNumbers");
            }
        }

        public int NumSpecialCharacters
        {
            get { return numSpecialCharacters; }
            set
            {
                numSpecialCharacters = value;
                RaisePropertyChanged("NumSpecialCharacters");
                RaisePropertyChanged("TextSpecialCharacters");
                RaisePropertyChanged("ColorSpecialCharacters");
            }
        }

        public int MinLength
        {
            get { return minLength; }
            set
            {
                minLength = value;
                RaisePropertyChanged("MinLength");
                RaisePropertyChanged("TextLength");
                RaisePropertyChanged("ColorLength");
                RaisePropertyChanged("IsLengthVisible");
                // A minimum affects the text, the colour, the row visibility and
                // AreRequirementsPresent, so all four are notified. Property names are plain
                // strings, so a new derived property must be added to these lists by hand, or its
                // binding will not refresh.
                RaisePropertyChanged("AreRequirementsPresent");
            }
        }

        public int MinNumUpperCase
        {
            get { return minNumUpperCase; }
            set
            {
                minNumUpperCase = value;
                RaisePropertyChanged("MinNumUpperCase");
                RaisePropertyChanged("TextUpperCase");
                RaisePropertyChanged("ColorUpperCase");
                RaisePropertyChanged("IsUpperCaseVisible");
                RaisePropertyChanged("AreRequirementsPresent");
            }
        }

        public int MinNumLowerCase
        {
            get { return minNumLowerCase; }
            set
            {
                minNumLowerCase = value;
                RaisePropertyChanged("MinNumLowerCase");
                RaisePropertyChanged("TextLowerCase");
                RaisePropertyChanged("ColorLowerCase");
                RaisePropertyChanged("IsLowerCaseVisible");
                RaisePropertyChanged("AreRequirementsPresent");
            }
        }

        public int MinNumNumbers
        {
            get { return minNumNumbers; }
            set
            {
                minNumNumbers = value;
                RaisePropertyChanged("MinNumNumbers");
                RaisePropertyChanged("TextNumbers");
                RaisePropertyChanged("ColorNumbers");
                RaisePropertyChanged("IsNumbersVisible");
                RaisePropertyChanged("AreRequirementsPresent");
            }
        }

        public int MinNumSpecialCharacters
        {
            get { return minNumSpecialCharacters; }
            set
            {
                minNumSpecialCharacters = value;
                RaisePropertyChanged("MinNumSpecialCharacters");
                RaisePropertyChanged("TextSpecialCharacters");
                RaisePropertyChanged("ColorSpecialCharacters");
                RaisePropertyChanged("IsSpecialCharactersVisible");
                RaisePropertyChanged("AreRequirementsPresent");
            }
        }

        public bool AreRequirementsPresent
        {
            get
            {
                // True when at least one minimum is above zero. For example, MinLength 8 with all
                // other minimums at 0 gives true, and all zeros gives false.
                return IsLengthVisible || IsUpperCaseVisible || IsLowerCaseVisible || IsNumbersVisible || IsSpecialCharactersVisible;
            }
        }

        public bool IsLengthVisible
        {
            get { return MinLength > 0; }
        }

        public bool IsUpperCaseVisible
        {
            get { return MinNumUpperCase > 0; }
        }

        public bool IsLowerCaseVisible
        {
            get { return MinNumLowerCase > 0; }
        }

        public bool IsNumbersVisible
        {
            get { return MinNumNumbers > 0; }
        }

        public bool IsSpecialCharactersVisible
        {
            get { return MinNumSpecialCharacters > 0; }
        }

        public Color ColorLength
        {
            get
            {
                // Green when the count meets or exceeds the minimum, otherwise red. For example,
                // Length 6 with MinLength 8 gives red, and with MinLength 0 the colour is always
                // green. The other four colour properties follow the same rule.
                if (Length >= MinLength)
                {
                    return Color.Green;
                }
                return Color.Red;
            }
        }

        public Color ColorUpperCase
        {
            get
            {
                if (NumUpperCase >= MinNumUpperCase)
                {
                    return Color.Green;
                }
                return Color.Red;
            }
        }

        public Color ColorLowerCase
        {
            get
            {
                if (NumLowerCase >= MinNumLowerCase)
                {
                    return Color.Green;
                }
                return Color.Red;
            }
        }

        public Color ColorNumbers
        {
            get
            {
                if (NumNumbers >= MinNumNumbers)
                {
                    return Color.Green;
                }
                return Color.Red;
            }
        }

        public Color ColorSpecialCharacters
        {
            get
            {
                if (NumSpecialCharacters >= MinNumSpecialCharacters)
                {
                    return Color.Green;
                }
                return Color.Red;
            }
        }

        public string TextLength
        {
            // Formats as "<label>: count / minimum"; for example, Length 6 and MinLength 8 give
            // "<label>: 6 / 8". The other requirement texts use the same layout.
            get { return string.Format("{0}: {1} / {2}", LabelLength, Length, MinLength); }
        }

        public string TextUpperCase
        {
            get { return string.Format("{0}: {1} / {2}", LabelUpperCase, NumUpperCase, MinNumUpperCase); }
        }

        public string TextLowerCase
        {
            get { return string.Format("{0}: {1} / {2}", LabelLowerCase, NumLowerCase, MinNumLowerCase); }
        }

        public string TextNumbers
        {
            get { return string.Format("{0}: {1} / {2}", LabelNumbers, NumNumbers, MinNumNumbers); }
        }

        public string TextSpecialCharacters
        {
            get { return string.Format("{0}: {1} / {2}", LabelSpecialCharacters, NumSpecialCharacters, MinNumSpecialCharacters); }
        }

        public string NewPasswordImageSource
        {
            // Shows the done icon when the new password is marked valid and the declined icon
            // otherwise. Validity is set from outside, not computed from the counts.
            get { return IsNewPasswordValid ? "measure_done" : "measure_declined"; }
        }

        public string ConfirmPasswordImageSource
        {
            get { return IsConfirmPasswordValid ? "measure_done" : "measure_declined"; }
        }

        public string ShowHideOldPasswordImageSource
        {
            // Shows the "visibility off" icon while the old password is visible.
            get { return IsOldPasswordVisible ? "ic_visibility_off_black_24dp" : "ic_visibility_black_24dp"; }
        }

        public string ShowHideNewPasswordImageSource
        {
            get { return IsNewPasswordVisible ? "ic_visibility_off_black_24dp" : "ic_visibility_black_24dp"; }
        }

        public string ShowHideConfirmPasswordImageSource
        {
            get { return IsConfirmPasswordVisible ? "ic_visibility_off_black_24dp" : "ic_visibility_black_24dp"; }
        }

        public string LabelChangePassword
        {
            // This label and all those below it are looked up on every read, with no cached field.
            get { return LocalizationPortableLib.Localize.GetString("common_label_change_password"); }
        }

        public string LabelEnterOldPassword
        {
            get { return LocalizationPortableLib.Localize.GetString("common_label_enter_old_password"); }
        }

        public string LabelEnterNewPassword
        {
            get { return LocalizationPortableLib.Localize.GetString("common_label_enter_new_password"); }
        }

        public string LabelConfirmNewPassword
        {
            get { return LocalizationPortableLib.Localize.GetString("common_label_confirm_new_password"); }
        }

        public string LabelError
        {
            get { return LocalizationPortableLib.Localize.GetString("Error"); }
        }

        public string LabelOk
        {
            get { return LocalizationPortableLib.Localize.GetString("Ok"); }
        }

        public string LabelInfo
        {
            get { return LocalizationPortableLib.Localize.GetString("common_label_info"); }
        }

        public string LabelLength
        {
            get { return LocalizationPortableLib.Localize.GetString("common_label_length"); }
        }

        public string LabelUpperCase
        {
            get { return LocalizationPortableLib.Localize.GetString("common_label_upper_case"); }
        }

        public string LabelLowerCase
        {
            get { return LocalizationPortableLib.Localize.GetString("common_label_lower_case"); }
        }

        public string LabelNumbers
        {
            get { return LocalizationPortableLib.Localize.GetString("common_label_numbers"); }
        }

        public string LabelSpecialCharacters
        {
            get { return LocalizationPortableLib.Localize.GetString("common_label_special_characters"); }
        }

        public string LabelRequirements
        {
            get { return LocalizationPortableLib.Localize.GetString("common_label_requirements"); }
        }

        public string MessagePasswordPoliciesError
        {
            get { return LocalizationPortableLib.Localize.GetString("common_message_password_policies_error"); }
        }

        public string MessageLoginFailed
        {
            get { return LocalizationPortableLib.Localize.GetString("common_message_login_failed"); }
        }
    }
}
