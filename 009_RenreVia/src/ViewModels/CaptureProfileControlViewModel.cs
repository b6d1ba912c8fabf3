/*
 * Presents the saved capture profiles for one camera and lets the user load, save, create and mark
 * a default profile through four LambdaCommands. AvailableProfiles is refilled from
 * CaptureProfilesModel at construction and after every save. CaptureControl and CameraName start
 * unset and are assigned by ControlFormViewModel.InitControls, so the commands depend on that call
 * having run. Capture start and stop events make the view re-evaluate whether loading is allowed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Scripting.Utils;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Models;
using RenreVia.Properties;         
using RenreVia.UI;
using RenreVia.Base.Utilities;

namespace RenreVia.ViewModels
{
    public class CaptureProfileControlViewModel: INotifyPropertyChanged
    {
        private readonly Models.Application _application;
        private readonly IWin32Window _parentWindow;
        private string _selectedProfile;
        private bool _validProfileSelected;
        
        public CaptureControl CaptureControl { get; set; }
        public ObservableCollection<String> AvailableProfiles { get; } = new ObservableCollection<string>();

        public CaptureProfileControlViewModel(Models.Application application, IWin32Window parentWindow)
        {
            _application = application;
            _parentWindow = parentWindow;
            // Fills AvailableProfiles before any binding reads it.
            Initialize();

            // Subscribed so that LoadCommand's CanExecute, which depends on the camera's capture
            // state, is re-queried whenever capture starts or stops.
            _application.OnCaptureEvent += ApplicationOnOnCaptureEvent;
            // Loading is allowed only when a camera is selected and that camera is not capturing.
            LoadCommand = new LambdaCommand(
                s => _application.IsCameraSelected && !_application.SelectedCamera.Capturing,
                s => Load(SelectedProfile));
            SaveCommand = new LambdaCommand(s => true, s => SaveProfile(SelectedProfile));
            // Passes the new-profile resource string, which SaveProfile recognises and replaces
            // with a name chosen in a dialog.
            NewCommand = new LambdaCommand(s => true, s => SaveProfile(Resources.ControlForm_cpc_SaveClickEvent__new_));
            SetDefaultCommand = new LambdaCommand(s => true, s=>SetDefaultProfile(SelectedProfile));

        }

        private void ApplicationOnOnCaptureEvent(object sender, CaptureEventArgs captureEventArgs)
        {
            switch (captureEventArgs.CaptureEvent)
            {
                case CaptureEvents.CaptureStarted:
                case CaptureEvents.CaptureStopped:
                    // Other capture events leave the command's state unchanged.
                    LoadCommand.SendCanExecuteChanged();
                    break;
            }
        }

        private void SetDefaultProfile(string selectedProfile)
        {
            // Ensures an entry exists for this camera, then overwrites it with the chosen profile
            // and persists the settings.
            if (!Settings.Default.DefaultProfilesByCamera.ContainsKey(CameraName))
            {
                Settings.Default.DefaultProfilesByCamera.Add(CameraName, "");
            }
            Settings.Default.DefaultProfilesByCamera[CameraName] = selectedProfile;
            Settings.Default.Save();
        }

        private void Load(string selectedProfile)
        {
            Tracer.TraceStart(LogLevel.INFO);
            // A false result from the capture control is only reported in a modal message box
            // owned by the parent window; the selection and list are left as they were.
            if (!CaptureControl.LoadCaptureProfile(selectedProfile))
            {
                MessageBox.Show(_parentWindow, Resources.ControlForm_cpc_LoadClickEvent_, Resources.ControlForm_cpc_LoadClickEvent_Error_loading_profile, MessageBoxButtons.OK);
            }
            Tracer.TraceEnd(LogLevel.INFO);
        }

        private void SaveProfile(string profileName)
        {
            Tracer.TraceStart(LogLevel.INFO);
            // Comparing against the same resource string that NewCommand passes is what separates
            // creating a profile from overwriting the selected one.
            if (profileName == Resources.ControlForm_cpc_SaveClickEvent__new_)
            {
                profileName = SelectNewProfileName();
                // A cancelled dialog yields null, so nothing is saved and the list is not
                // reloaded.
                if (string.IsNullOrEmpty(profileName))
                {
                    Tracer.TraceEnd(LogLevel.WARNING, "null or empty profile name - cancelled?");
                    return;
                }
            }
            CaptureControl.SaveCaptureProfile(profileName);
            // The list is reloaded before selecting, so the saved name is already in
            // AvailableProfiles when SelectedProfile changes.
            Initialize();
            SelectedProfile = profileName;
            Tracer.TraceEnd(LogLevel.INFO);
        }

        private string SelectNewProfileName()
        {
            Tracer.TraceStart(LogLevel.INFO);
            using (ProfileNameForm pnf = new ProfileNameForm())
            {
                if (pnf.ShowDialog(_parentWindow) == DialogResult.Cancel)
                {
                    Tracer.TraceEnd(LogLevel.INFO, "User cancelled select new profile name");
                    return null;
                }
                Tracer.TraceEnd(LogLevel.INFO);
                // The camera name is appended to the typed name; for example, Indoor typed for a
                // camera named Cam1 becomes "Indoor (Cam1)".
                return pnf.ProfileName + " (" + CameraName + ")";
            }
        }

        private void Initialize()
        {
            // Clearing and refilling replaces the whole list, so AvailableProfiles mirrors the
            // model exactly after each call.
            AvailableProfiles.Clear();
            CollectionUtils.AddRange(AvailableProfiles, CaptureProfilesModel.GetCaptureProfileList());
        }  

        public LambdaCommand LoadCommand { get; set; }

        public LambdaCommand SaveCommand { get; set; }
        
        public LambdaCommand NewCommand { get; set; }
        
        public LambdaCommand SetDefaultCommand { get; set; }

        public string SelectedProfile
        {
            get { return _selectedProfile; }
            set
            {
                // Assigning the same name raises no events.
                if (value == _selectedProfile) return;
                _selectedProfile = value;
                // A null or empty selection turns ValidProfileSelected off, and that flag is
                // updated before SelectedProfile's own notification is raised.
                ValidProfileSelected = !string.IsNullOrEmpty(_selectedProfile);
                OnPropertyChanged("SelectedProfile");
            }
        }

        public bool ValidProfileSelected
        {
            get { return _validProfileSelected; }
            set
            {
                if (value == _validProfileSelected) return;
                _validProfileSelected = value;
                OnPropertyChanged("ValidProfileSelected");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Set from the device name in ControlFormViewModel.InitControls; it is used as the
        /// settings key for the default profile and as the suffix of new profile names.
        /// </summary>
        public string CameraName { get; set; }
    }
}
