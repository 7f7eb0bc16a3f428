/*
 * Event handlers that connect the quick-entry incident page's pickers, dialogs and tab navigation
 * to its view model. Each picker opens a shared overlay, person selector, alert or action sheet,
 * and passes a callback that writes the choice into the view model. For the list fields
 * (additional users, witnesses, first aid users), new entries are merged without duplicates and
 * sorted, then rendered as summary text that also shows or hides the matching edit button. After a
 * list edit, the list is replaced and the same selection handler runs with no item, so only the
 * summary is rebuilt. The witness dialog and the tab navigation share lastActiveTabItem and the
 * bottom bar; navigation walks linked tab items, skips hidden ones and submits after the last
 * visible tab.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using quaveTix.Core;
using quaveTix.Manager;
using quaveTix.Manager.data;
using quaveTix.Models;
using quaveTix.Models.IncidentManagement;
using quaveTix.UI.Helper;
using quaveTix.UI.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using quaveTix.UI.Views.CustomViews;
using quaveTix.UI.Models;

namespace quaveTix.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(MenuItemID), nameof(MenuItemID))]
    public partial class IncidentManagementQuickEntryPage : SEContentPage
    {
        /// <summary>
        /// Menu item the page was opened from, set through the query property above.
        /// </summary>
        public string MenuItemID { get; set; }

        #region Events

        void OnEntryPotentialSelectionTapped(object sender, EventArgs eventArgs)
        {
            // The potential template is set on the shared overlay here and undone by
            // ResetItemTemplate in the select and cancel callbacks, so later users of the same
            // overlay instance start from its default template.
            listSelectionOverlay.SetItemTemplate(ref potentialTemplate);
            listSelectionOverlay.InitializeAndShow(viewModel.PotentialLabel, viewModel.Potentials, OnPotentialSelected, false, OnPotentialCanceled);
        }

        void OnPotentialSelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            // A null selection keeps the current potential and returns straight away.
            if (eventArgs.SelectedItem == null) { return; }

            // The `as` cast yields null for an item that is not a potential, and that null is
            // stored.
            viewModel.Potential = eventArgs.SelectedItem as RIncidentManagementPotential;

            listSelectionOverlay.ResetItemTemplate();
        }

        void OnPotentialCanceled(object sender, EventArgs eventArgs)
        {
            listSelectionOverlay.ResetItemTemplate();
        }

        void OnDescriptionCompleted(object sender, TextChangedEventArgs eventArgs)
        {
            // Runs on each text change, so the view model follows the entry as it is typed.
            viewModel.Description = eventArgs.NewTextValue;
        }

        void OnEntryClassificationSelectionTapped(object sender, EventArgs eventArgs)
        {
            // A new overlay bound to gridOverlay replaces the field, and later calls that use
            // listSelectionOverlay (potential, medic selection) then work on this instance.
            listSelectionOverlay = new ListSelectionOverlayContentView(gridOverlay);
            listSelectionOverlay.InitializeAndShow(viewModel.ClassificationLabel, viewModel.Classifications, OnClassificationSelected);
        }

        void OnClassificationSelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            if (eventArgs.SelectedItem != null)
            {
                viewModel.Classification = eventArgs.SelectedItem as RIncidentManagementIncidentTypeClass;
            }
            else
            {
                // An empty classification is stored instead of null when the selection is cleared.
                viewModel.Classification = new RIncidentManagementIncidentTypeClass();
            }
        }

        void OnEntryCategorySelectionTapped(object sender, EventArgs eventArgs)
        {
            listSelectionOverlay = new ListSelectionOverlayContentView(gridOverlay);
            listSelectionOverlay.InitializeAndShow(viewModel.CategoryLabel, viewModel.Categories, OnCategorySelected);
        }

        void OnCategorySelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            if (eventArgs.SelectedItem != null)
            {
                viewModel.Category = eventArgs.SelectedItem as RIncidentManagementIncidentSubType;
            }
            else
            {
                // As with the classification, a cleared selection stores an empty instance rather
                // than null.
                viewModel.Category = new RIncidentManagementIncidentSubType();
            }
        }

        void OnEntryRecordedUserTapped(object sender, EventArgs eventArgs)
        {
            // The recorded user comes from internal users under the restricted filter.
            personSelectionContentView.Show(OnRecordedUserSelected, UserSelectionContentView.SelectionFilter.Restricted, UserManager.UserType.Internal);
        }

        void OnRecordedUserSelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            if (eventArgs.SelectedItem != null)
            {
                viewModel.RecordedUser = eventArgs.SelectedItem as RUsers;
            }
            else
            {
                viewModel.RecordedUser = new RUsers();
            }
        }

        void OnEntryAffectedPersonSelectionTapped(object sender, EventArgs eventArgs)
        {
            // IsAffectedPersonOptional is passed to the selector as an extra argument.
            personSelectionContentView.Show(OnAffectedPersonSelected, UserSelectionContentView.SelectionFilter.AccidentQuickEntry, UserManager.UserType.Internal, viewModel.IsAffectedPersonOptional);
        }

        void OnAffectedPersonSelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            // Person and department are set together; any item that is not an RUsers, including
            // null, falls to the else branch and clears both.
            RUsers user = null;

            if (eventArgs.SelectedItem != null)
            {
                user = eventArgs.SelectedItem as RUsers;
            }

            if (user != null)
            {
                // The department is looked up by the user's Oid as a string; if no organisation is
                // found, the department already in the view model stays as it was.
                ROrganisation org = OrganisationTreeManager.Instance.GetOrganisation(user.Oid.ToString());
                if (org != null)
                {
                    viewModel.Department = org;
                }

                viewModel.PersonConcerned = user;
            }
            else
            {
                viewModel.Department = new ROrganisation();
                viewModel.PersonConcerned = new RUsers();
            }
        }

        void OnDepartmentSelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            // The department picker reuses the affected-person handler, so its selected item is
            // treated as a user and sets both person and department.
            OnAffectedPersonSelected(sender, eventArgs);
        }

        void OnButtonAddAdditionalUserTapped(object sender, EventArgs eventArgs)
        {
            // ShowAllAdditionalUsers turns off filtering; otherwise the additional-user filter
            // limits the choices.
            personSelectionContentView.Show(OnAdditionalUserSelected, viewModel.ShowAllAdditionalUsers ? UserSelectionContentView.SelectionFilter.None : UserSelectionContentView.SelectionFilter.AccidentAdditionalUser, UserManager.UserType.Internal);
        }

        void OnButtonEditAdditionalUsersTapped(object sender, EventArgs eventArgs)
        {
            // The deletion overlay works on the current list, and its callback receives the
            // entries that remain.
            deletionListOverlayContentView.InitializeAndShow(viewModel.AdditionalUsersLabel, viewModel.AdditionalUsers, OnAdditionalUsersEdited);
        }

        void OnAdditionalUsersEdited(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            // SelectedItem carries the whole remaining list, not a single item.
            if (eventArgs.SelectedItem is IEnumerable<object> users)
            {
                try
                {
                    // Cast is lazy, so a wrong element type throws inside ToList; the catch then
                    // logs it and the old list stays unchanged.
                    IEnumerable<RUsers> casted = users.Cast<RUsers>();
                    viewModel.AdditionalUsers = casted.ToList();
                    // Passing null skips the add step and only rebuilds the summary and the edit
                    // button visibility.
                    OnAdditionalUserSelected(null, null);
                }
                catch (Exception ex)
                {
                    Logger.WriteLine(ex.Message);
                }
            }
        }

        void OnAdditionalUserSelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            // The null-conditional lets the handler run with null arguments and only refresh the
            // summary.
            var item = eventArgs?.SelectedItem;

            if (item is RUsers user)
            {
                // Users are matched by Id. A duplicate returns before the summary rebuild, which
                // leaves the existing summary as it is.
                RUsers existingUser = viewModel.AdditionalUsers.FirstOrDefault(u => u.Id == user.Id);

                if (existingUser != null)
                {
                    return;
                }

                viewModel.AdditionalUsers.Add(user);
                // A new sorted list is assigned rather than sorting in place.
                viewModel.AdditionalUsers = viewModel.AdditionalUsers.OrderBy(u => u.FormattedFullName).ToList();
            }

            // Check if additional user data have to be displayed

            viewModel.AdditionalUsersInfo = string.Empty;

            // Names are joined by newlines with no trailing one; for users "A" and "B" the info
            // becomes "A\nB", and an empty list leaves it empty, which hides the edit button.
            bool isFirst = true;

            foreach (RUsers u in viewModel.AdditionalUsers)
            {
                if (!isFirst)
                {
                    viewModel.AdditionalUsersInfo += "\n";
                }

                viewModel.AdditionalUsersInfo += u.FormattedFullName;

                isFirst = false;
            }

            btnEditAdditionalUsers.IsVisible = !string.IsNullOrWhiteSpace(viewModel.AdditionalUsersInfo);
        }

        void OnButtonAddWitnessTapped(object sender, EventArgs eventArgs)
        {
            // The yes or no answer arrives in OnWitnessOptionSelected: yes picks a witness from
            // the users, no opens the manual witness dialog.
            DependencyService.Get<IMessageHelper>().DisplayAlert(viewModel.SelectLabel, viewModel.IsWitnessFromUsersLabel, viewModel.YesLabel,
                                                                 viewModel.NoLabel, OnWitnessOptionSelected);
        }

        void OnWitnessOptionSelected(bool value)
        {
            if (value)
            {
                // ShowAllWitnessUsers removes the witness filter from the user picker.
                personSelectionContentView.Show(OnWitnessSelected, viewModel.ShowAllWitnessUsers ? UserSelectionContentView.SelectionFilter.None : UserSelectionContentView.SelectionFilter.AccidentWitness, UserManager.UserType.Internal);
            }
            else
            {
                // Custom witness fields are cleared before the dialog is shown, so it opens empty.
                viewModel.ResetCustomWitnessData();

                // Open up a popup
                lastActiveTabItem = viewModel.TabItems.First(i => i.IsActive);
                // First throws if no tab is active. The active tab is stored and turned off so
                // that OnWitnessOkTapped and OnWitnessCancelTapped can turn it on again.
                lastActiveTabItem.IsActive = false;

                viewModel.IsWitnessDialogVisible = true;

                // The bottom bar is hidden while the dialog is open and shown again when it
                // closes.
                BottomBar.IsVisible = false;
            }
        }

        void OnButtonEditWitnessesTapped(object sender, EventArgs eventArgs)
        {
            // Same edit pattern as the additional users: the remaining list comes back and
            // replaces viewModel.Witnesses.
            deletionListOverlayContentView.InitializeAndShow(viewModel.WitnessesLabel, viewModel.Witnesses, OnWitnessesEdited);
        }

        void OnWitnessesEdited(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            if (eventArgs.SelectedItem is IEnumerable<object> witnesses)
            {
                try
                {
                    IEnumerable<RIncidentManagementWitness> casted = witnesses.Cast<RIncidentManagementWitness>();
                    viewModel.Witnesses = casted.ToList();
                    // Null arguments make OnWitnessSelected only rebuild the witness summary.
                    OnWitnessSelected(null, null);
                }
                catch (Exception ex)
                {
                    Logger.WriteLine(ex.Message);
                }
            }
        }

        void OnWitnessSelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            // With no item, the add step is skipped and only the summary below runs.
            if (eventArgs?.SelectedItem != null)
            {
                RIncidentManagementWitness existingWitness = null;
                var item = eventArgs.SelectedItem;

                if (item is RUsers user)
                {
                    // A user is treated as already added when a witness with the same awUid
                    // exists; in that case it returns without rebuilding the summary.
                    existingWitness = viewModel.Witnesses.FirstOrDefault(w => w.awUid == user.Id);

                    if (existingWitness != null)
                    {
                        return;
                    }

                    // A user picked as a witness is copied into a witness record with empty phone,
                    // mobile and comment.
                    existingWitness = new RIncidentManagementWitness
                    {
                        awUid = user.Id,
                        awName = user.Name,
                        awFirstname = user.FirstName,
                        awPhone = string.Empty,
                        awMobil = string.Empty,
                        awComment = string.Empty
                    };
                }
                else if (item is RIncidentManagementWitness witness)
                {
                    // A witness typed into the dialog is added as given, with no duplicate check.
                    existingWitness = witness;
                }

                viewModel.Witnesses.Add(existingWitness);

                // Witnesses are ordered by surname and then first name.
                viewModel.Witnesses = viewModel.Witnesses.OrderBy(w => w.awName).ThenBy(w => w.awFirstname).ToList();
            }

            // Check if additional witness data have to be displayed

            viewModel.WitnessesInfo = string.Empty;

            bool isFirst = true;

            foreach (RIncidentManagementWitness witness in viewModel.Witnesses)
            {
                if (!isFirst)
                {
                    viewModel.WitnessesInfo += "\n";
                }

                // Each line reads "Name, Firstname"; for two witnesses this gives "Doe, Ann\nRoe,
                // Ben".
                viewModel.WitnessesInfo += $"{witness.awName}, {witness.awFirstname}";

                isFirst = false;
            }

            btnEditWitnesses.IsVisible = !string.IsNullOrWhiteSpace(viewModel.WitnessesInfo);
        }

        void OnWitnessOkTapped(object sender, EventArgs eventArgs)
        {
            // An invalid name keeps the dialog open and scrolls the name entry into view instead
            // of adding anything.
            if (!entryWitnessName.ValidateEntry())
            {
                MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await svWitness.ScrollToAsync(entryWitnessName, ScrollToPosition.Start, true);
                });
                return;
            }

            // The witness is built from the dialog fields and has no awUid, so it does not match
            // any user-based witness.
            RIncidentManagementWitness witness = new RIncidentManagementWitness
            {
                awName = viewModel.WitnessName,
                awFirstname = viewModel.WitnessFirstName,
                awPhone = viewModel.WitnessPhoneNumber,
                awMobil = viewModel.WitnessMobileNumber,
                awEyeWitness = viewModel.WasEyewitness,
                awComment = viewModel.WitnessRemark
            };

            // Index -1 is passed with the item because it does not come from a list; the regular
            // add and sort path handles it.
            OnWitnessSelected(null, new SelectedItemChangedEventArgs(witness, -1));

            // Restores the tab that OnWitnessOptionSelected turned off, then closes the dialog and
            // shows the bottom bar again.
            lastActiveTabItem.IsActive = true;

            viewModel.IsWitnessDialogVisible = false;

            BottomBar.IsVisible = true;
        }

        void OnWitnessCancelTapped(object sender, EventArgs eventArgs)
        {
            // Cancel adds nothing; the entered fields stay until ResetCustomWitnessData runs on
            // the next manual entry.
            lastActiveTabItem.IsActive = true;

            viewModel.IsWitnessDialogVisible = false;

            BottomBar.IsVisible = true;
        }

        void OnEntryFirstAidUserTapped(object sender, EventArgs eventArgs)
        {
        }

        void OnButtonAddFirstAidUserTapped(object sender, EventArgs eventArgs)
        {
            // The chosen label comes back as a string, and OnFirstAidUserOptionSelected compares
            // it with these same labels.
            string[] values = { viewModel.FirstAiderLabel, viewModel.MedicHospitalLabel, viewModel.OtherLabel };
            DependencyService.Get<IMessageHelper>().DisplayActionSheet(viewModel.SelectLabel, null, null, values, OnFirstAidUserOptionSelected);
        }

        void OnFirstAidUserOptionSelected(string option)
        {
            // The numbers 1, 2 and 3 passed below set each entry's Type, which drives both the
            // sort order and the section headings in the summary.
            if (option == viewModel.FirstAiderLabel)
            {
                personSelectionContentView.Show((sender, eventArgs) => OnFirstAidUserSelected(eventArgs, 1), viewModel.ShowAllFirstAidUsers ? UserSelectionContentView.SelectionFilter.None : UserSelectionContentView.SelectionFilter.AccidentFirstAider, UserManager.UserType.Internal);
            }
            else if (option == viewModel.MedicHospitalLabel)
            {
                // Medics come from the shared list overlay, not from the person selector.
                listSelectionOverlay.InitializeAndShow(viewModel.SelectLabel, viewModel.Medics, (sender, eventArgs) => OnFirstAidUserSelected(eventArgs, 2), false);

            }
            else if (option == viewModel.OtherLabel)
            {
                // The "other" option uses the same user filter as first aiders and differs only in
                // Type 3.
                personSelectionContentView.Show((s, a) => OnFirstAidUserSelected(a, 3), viewModel.ShowAllFirstAidUsers ? UserSelectionContentView.SelectionFilter.None : UserSelectionContentView.SelectionFilter.AccidentFirstAider, UserManager.UserType.Internal);
            }
        }

        void OnButtonEditFirstAidUsersTapped(object sender, EventArgs eventArgs)
        {
            deletionListOverlayContentView.InitializeAndShow(viewModel.SelectLabel, viewModel.FirstAidUsers, OnFirstAidUsersEdited);
        }

        void OnFirstAidUsersEdited(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            if (eventArgs.SelectedItem is IEnumerable<object> firstAidUsers)
            {
                try
                {
                    // Same lazy Cast as the other list edits: a bad element type is caught and
                    // logged, and the list stays unchanged.
                    IEnumerable<IncidentManagementQuickEntryViewModel.FirstAidUser> casted = firstAidUsers.Cast<IncidentManagementQuickEntryViewModel.FirstAidUser>();
                    viewModel.FirstAidUsers = casted.ToList();
                    // Null arguments with Type 0 only rebuild the summary.
                    OnFirstAidUserSelected(null, 0);
                }
                catch (Exception ex)
                {
                    Logger.WriteLine(ex.Message);
                }
            }
        }

        void OnFirstAidUserSelected(SelectedItemChangedEventArgs eventArgs, int type)
        {
            var item = eventArgs?.SelectedItem;

            if (item is RUsers user)
            {
                // The duplicate check compares UId only, whatever the Type, so a person already
                // listed under one type is not added again under another. A duplicate returns
                // before the summary rebuild.
                IncidentManagementQuickEntryViewModel.FirstAidUser firstAidUser = viewModel.FirstAidUsers.FirstOrDefault(u => u.UId == user.Id);

                if (firstAidUser != null)
                {
                    return;
                }

                viewModel.FirstAidUsers.Add(new IncidentManagementQuickEntryViewModel.FirstAidUser
                {
                    UId = user.Id,
                    Type = type,
                    Name = user.Name,
                    FirstName = user.FirstName
                });
            }
            else if (eventArgs?.SelectedItem is RIncidentManagementMedic medic)
            {
                IncidentManagementQuickEntryViewModel.FirstAidUser firstAidUser = viewModel.FirstAidUsers.FirstOrDefault(u => u.UId == medic.Id);

                if (firstAidUser != null)
                {
                    return;
                }

                // External medics use the company as the name with an empty first name; without a
                // company, the contact's name and first name are used.
                firstAidUser = new IncidentManagementQuickEntryViewModel.FirstAidUser
                {
                    UId = medic.Id,
                    Type = type,
                    IsExtern = true,
                    Name = !string.IsNullOrWhiteSpace(medic.Company) ? medic.Company : medic.ContactName,
                    FirstName = !string.IsNullOrWhiteSpace(medic.Company) ? string.Empty : medic.ContactFirstname
                };

                viewModel.FirstAidUsers.Add(firstAidUser);

                // The answer comes later through the callback and sets IsFirstAttendingDoctor on
                // the entry that was already added.
                DependencyService.Get<IMessageHelper>().DisplayAlert(viewModel.SelectLabel, viewModel.FirstDoctorLabel, viewModel.YesLabel,
                                                                     viewModel.NoLabel, isFirstAttendingDoctor => firstAidUser.IsFirstAttendingDoctor = isFirstAttendingDoctor);
            }

            // Check if additional data have to be displayed

            viewModel.FirstAidUserInfo = new ColoredText();

            // Sort by type (first aider, medic/hospital, other) and thereafter alphabetically
            if (viewModel.FirstAidUsers.Any())
            {
                // Sorting by Type first groups the entries so that each heading is written once.
                viewModel.FirstAidUsers = viewModel.FirstAidUsers.OrderBy(u => u.Type).ThenBy(u => u.FormattedFullName).ToList();
                // currentType starts at 0, below every real Type, so the first entry always writes
                // a heading. isFirst records that an earlier group exists and needs a blank line
                // before the next heading.
                int currentType = 0;
                bool isFirst = false;

                foreach (IncidentManagementQuickEntryViewModel.FirstAidUser u in viewModel.FirstAidUsers)
                {
                    if (currentType != u.Type)
                    {
                        switch (u.Type)
                        {
                            case 1:
                                viewModel.FirstAidUserInfo.AddText(viewModel.FirstAiderLabel, Color.SlateGray);
                                isFirst = true;
                                break;
                            case 2:
                                // Example: a first aider A and an "other" C give FirstAiderLabel,
                                // newline, A, newline, newline, OtherLabel, newline, C.
                                if (isFirst)
                                {
                                    viewModel.FirstAidUserInfo.AddText(Environment.NewLine, Color.Black);
                                    viewModel.FirstAidUserInfo.AddText(Environment.NewLine, Color.Black);
                                }
                                viewModel.FirstAidUserInfo.AddText(viewModel.MedicHospitalLabel, Color.SlateGray);
                                isFirst = true;
                                break;
                            case 3:
                                if (isFirst)
                                {
                                    viewModel.FirstAidUserInfo.AddText(Environment.NewLine, Color.Black);
                                    viewModel.FirstAidUserInfo.AddText(Environment.NewLine, Color.Black);
                                }
                                viewModel.FirstAidUserInfo.AddText(viewModel.OtherLabel, Color.SlateGray);
                                break;
                        }

                        currentType = u.Type;
                    }

                    // Each name goes on its own line below its heading.
                    viewModel.FirstAidUserInfo.AddText(Environment.NewLine, Color.Black);
                    viewModel.FirstAidUserInfo.AddText(u.FormattedFullName, Color.Black);
                }
            }

            // The edit button depends on the first text piece, which stays empty when there are no
            // entries.
            btnEditFirstAidUsers.IsVisible = !string.IsNullOrWhiteSpace(viewModel.FirstAidUserInfo.FirstTextValue);
            // The notification is raised here because the text is added to the object after it was
            // assigned to the view model.
            viewModel.RaisePropertyChanged(nameof(IncidentManagementQuickEntryViewModel.FirstAidUserInfo));
        }

        void OnInjuryTypeSelectionOk()
        {
            // The summary is rebuilt in full from the injury manager's groups each time selection
            // is confirmed.
            IEnumerable<InjuryTypeGroup> injuries = IncidentManagementInjuryManager.Instance.Injuries;
            ColoredText coloredText = new ColoredText();

            // Cleared first so that the summary is empty until the rebuilt text is assigned.
            viewModel.Injuries = (FormattedString)string.Empty;

            foreach (InjuryTypeGroup group in injuries)
            {
                bool isFirst = true;

                // Each group yields its body part in black, then its injury types in slate gray
                // joined by ", ", then a newline; a group Hand with Cut and Burn gives "Hand:\n",
                // "Cut", ", Burn", "\n".
                coloredText.AddText($"{group.BodyPart}:\n", Color.Black);
                foreach (InjuryTypeItem item in group)
                {
                    string text = string.Empty;

                    if (!isFirst)
                    {
                        text += ", ";
                    }

                    text += item.InjuryType;

                    coloredText.AddText(text, Color.SlateGray);
                    isFirst = false;
                }

                coloredText.AddText("\n", Color.SlateGray);
            }

            viewModel.Injuries = coloredText.ToFormattedString();

            btnEditInjuries.IsVisible = !string.IsNullOrWhiteSpace(viewModel.Injuries.ToString());
            // The missing-person flag is shown only when injuries exist and personal disclosures
            // are not in use.
            viewModel.IsPersonMissingVisible = !viewModel.UsePersonalDisclosures && !string.IsNullOrWhiteSpace(viewModel.Injuries.ToString());
        }

        void OnIgnoreTapped(object sender, EventArgs eventArgs)
        {
        }

        #endregion

        #region Base Methods

        void OnPreviousTab()
        {
            // First throws if no tab is active. The loop follows PreviousTabItem links past hidden
            // tabs; if none is visible, nothing changes.
            IncidentManagementQuickEntryViewModel.TabItem currentTabItem = viewModel.TabItems.First(i => i.IsActive);

            for (IncidentManagementQuickEntryViewModel.TabItem itemToGo = currentTabItem.PreviousTabItem; itemToGo != null; itemToGo = itemToGo.PreviousTabItem)
            {
                if (itemToGo.IsVisible)
                {
                    currentTabItem.IsActive = false;
                    itemToGo.IsActive = true;

                    // Going back always leaves a later tab, so the next button gets its standard
                    // next icon again.
                    BottomBar.SetIcon(nextTabBottomBarIndex, "round_navigate_next_24");
                    // Previous is disabled only when the target is the first entry in TabItems,
                    // whatever that entry's visibility.
                    BottomBar.EnableItem(previousTabBottomBarIndex, itemToGo != viewModel.TabItems.FirstOrDefault());
                    
                    UpdateBottomBar();
                    return;
                }
            }
        }

        void OnNextTab()
        {
            IncidentManagementQuickEntryViewModel.TabItem currentTabItem = viewModel.TabItems.First(i => i.IsActive);

            // Moving forward requires the mandatory fields on the current tab's scroll view to be
            // valid; going back has no such check.
            if (!AreMandatoryFieldsValid(currentTabItem.ScrollView))
            {
                return;
            }

            // Move on to the next visible tab
            for (IncidentManagementQuickEntryViewModel.TabItem itemToGo = currentTabItem.NextTabItem; itemToGo != null; itemToGo = itemToGo.NextTabItem)
            {
                if (itemToGo.IsVisible)
                {
                    currentTabItem.IsActive = false;
                    itemToGo.IsActive = true;

                    // After a forward move there is always a tab behind, so previous is enabled.
                    BottomBar.EnableItem(previousTabBottomBarIndex);

                    UpdateBottomBar();
                    return;
                }
            }

            // Submit when no visible tab follows, that is when the active tab is the last one
            // shown
            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // The task is not awaited, so OnNextTab returns before the submission finishes.
                await OnSubmit();
            });
        }

        #endregion
    }
}
