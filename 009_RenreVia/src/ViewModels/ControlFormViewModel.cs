/*
 * Builds and maintains the grouped list of camera controls shown in the control form. InitControls
 * turns each control category of a CaptureControl into a ControlGroupViewModel, puts a
 * capture-profile group first, restores each group's expanded state from settings and sorts the
 * groups by an order persisted per device. While groups are shown, any change to the Groups
 * collection rewrites that persisted order. ClearControls saves the expanded states, disposes the
 * groups and detaches the capture control. WriteControlState dumps the current control state to a
 * file.
 */
using System.Collections.ObjectModel;
using RenreVia.Base.PropertyControls;
using System.ComponentModel;
using System.Collections.Generic;
using System;
using System.Windows.Forms;
using System.Linq;
using RenreVia.Base;
using RenreVia.UI;
using RenreVia.Models;
using RenreVia.Base.Utilities;
using Microsoft.Scripting.Utils;
using Application = System.Windows.Forms.Application;

namespace RenreVia.ViewModels
{
        public sealed partial class ControlFormViewModel : INotifyPropertyChanged
        {
            bool _controlsEnabled;
            private bool _advertVisibility;
            private CaptureControl _captureControl;
            private string _cameraName;
            private Models.Application _application;
            /// <summary>
            /// Holds the semicolon-separated group titles for the current device and is replaced on
            /// every InitControls call.
            /// </summary>
            private PersistedString _groupsOrder;

            public ObservableCollection<ControlGroupViewModel> Groups { get; } = new ObservableCollection<ControlGroupViewModel>();

            public ControlFormViewModel(IWin32Window parentWindow, Models.Application application)
            {
                _application = application;
                // The profile view model is created once and reused across devices; InitControls
                // points it at the current capture control and camera.
                CPCViewModel = new CaptureProfileControlViewModel(application, parentWindow);
                AdvertVisibility = true;
                AdvertViewModel = new AdvertViewModel(application);
            }

        private void GroupsOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // Runs on every add, remove or move, so a reordering by the user is stored immediately
            // as the titles in display order.
            _groupsOrder.Value = String.Join(";", Groups.Select(x => x.Title));
        }

        public CaptureProfileControlViewModel CPCViewModel { get; }

        public void InitControls(CaptureControl captureControl, string deviceName)
            {
                CPCViewModel.CaptureControl = captureControl;
                CPCViewModel.CameraName = deviceName;
                _cameraName = deviceName;
                _captureControl = captureControl;
                // Refreshes the capture control before its categories and controls are read below.
                _captureControl.Refresh();

                // Detached while the collection is rebuilt so that Clear and AddRange do not
                // overwrite the saved order with an empty or partial list; it is reattached at the
                // end.
                Groups.CollectionChanged -= GroupsOnCollectionChanged;

                Groups.Clear();
                List<ControlGroupViewModel> tempGroups = new List<ControlGroupViewModel>();

                // The capture profile group is placed first in the build order, ahead of every
                // category group.
                ControlGroupViewModel capGroup = new ControlGroupViewModel { Title = "Capture Profiles" };
                capGroup.Controls.Add(CPCViewModel);
                tempGroups.Add(capGroup);

                // BuildGroup returns null for categories with no usable controls, and those are
                // dropped here.
                foreach (ControlGroupViewModel g in _captureControl.ControlCategories.Select(BuildGroup).Where(x=>x!=null))
                {
                    tempGroups.Add(g);
                }

                foreach (var g in tempGroups)
                {
                    if (Properties.Settings.Default.ControlGroupsExpanded.ContainsKey(g.Title))
                    {
                        // Groups with no saved entry keep their default Expanded value.
                        g.Expanded = Properties.Settings.Default.ControlGroupsExpanded[g.Title];
                    }
                }

                // The key includes the device name, so each camera keeps its own group order.
                _groupsOrder = new PersistedString("GroupsOrder." + deviceName, "");

                if (!String.IsNullOrEmpty(_groupsOrder))
                {
                    Dictionary<string, double> posDict = GetGroupOrdering(tempGroups);

                    // Groups are sorted by the position GetGroupOrdering assigns to each title;
                    // without a saved order they stay in build order.
                    CollectionUtils.AddRange(Groups, tempGroups.OrderBy(x => posDict[x.Title]));
                }
                else
                {
                    CollectionUtils.AddRange(Groups, tempGroups);
                }

                Groups.CollectionChanged += GroupsOnCollectionChanged;

        }

        /// <summary>
        /// Turns the saved order into a sort key for each title and places titles missing from the
        /// saved string next to their neighbours in build order. Saved titles get their index times
        /// 100, so "A;B;C" gives 0, 100 and 200. A missing title that follows a known one gets the
        /// previous position plus one. Missing titles seen before any known title are placed just
        /// below the next known title. For build order X, A, Y, B this gives X = -1, A = 0, Y = 1,
        /// B = 100.
        /// </summary>
        private Dictionary<string, double> GetGroupOrdering(List<ControlGroupViewModel> tempGroups)
        {
            Dictionary<string, double> posDict = _groupsOrder.Value.Split(';').Select((n, i) => Tuple.Create(n, i)).ToDictionary(x => x.Item1, x => x.Item2 * 100.0);
            string lastKnownPos = null;

            var unknown = new List<string>();
            foreach (string title in tempGroups.Select(x => x.Title))
            {
                if (!posDict.ContainsKey(title))
                {
                    if (lastKnownPos != null)
                    {
                        // Consecutive missing titles chain upward; after A at 0 they get 1, 2 and
                        // 3, because lastKnownPos moves to each title as it is inserted.
                        var newPos = posDict[lastKnownPos] + 1;
                        posDict[title] = newPos;
                        lastKnownPos = title;
                    }
                    else
                    {
                        unknown.Add(title);
                    }
                }
                else
                {
                    if (unknown.Any())
                    {
                        // The pending titles are numbered upward from here, so the last of them
                        // lands exactly one below this title.
                        var newPos = posDict[title] - unknown.Count;
                        foreach (var u in unknown)
                        {
                            posDict[u] = newPos++;
                        }
                        unknown.Clear();
                    }

                    lastKnownPos = title;
                }
            }
            return posDict;
        }

        /// <summary>
        /// Builds one group from a category's available controls, taken in reverse of GetControls
        /// order, and returns null when nothing was added so the caller can drop the group.
        /// </summary>
        private ControlGroupViewModel BuildGroup(CategoryName category)
            {
                Tracer.TraceStart(LogLevel.VERBOSE);
                var viewModel = new ControlGroupViewModel { Title = category.DisplayName };

                var allControls = _captureControl.GetControls(category).ToList();
                allControls.Reverse();

                var xControl = _captureControl.Find(category, CommonPropertyIDs.ROIX) as IIntPropertyControl;
                var yControl = (IIntPropertyControl)_captureControl.Find(category, CommonPropertyIDs.ROIY);
                // Pan/tilt applies only when both ROI controls exist and are available, and in
                // that case the two are not shown individually.
                var panTiltAvailable = (xControl != null) && (yControl!=null) && xControl.Available && yControl.Available;
                foreach (IBasePropertyControl c in allControls)
                {
                    if (c.Available)
                    {
                        if (panTiltAvailable && (c.Id == CommonPropertyIDs.ROIX || c.Id == CommonPropertyIDs.ROIY))
                            continue;         
                        // CreateViewModel can return null, and such controls are left out.
                        var propertyViewModel = CreateViewModel(c);
                        if (propertyViewModel != null)
                        {
                            viewModel.Controls.Add(propertyViewModel);
                        }
                    }
                }

                // The combined pan/tilt control is appended only if at least one axis has a range;
                // if neither has one, the group shows neither the ROI controls nor a pan/tilt
                // control.
                if (panTiltAvailable && (xControl.Maximum > xControl.Minimum
                                         || yControl.Maximum > yControl.Minimum))
                {
                    // The reset control is looked up without a category, and the as-cast passes
                    // null when it is missing or of another type.
                    PanTiltViewModel panTilt = new PanTiltViewModel(_cameraName, xControl, yControl, _captureControl.Find(CommonPropertyIDs.PanTiltReset) as IDiscreteValuePropertyControl);
                    viewModel.Controls.Add(panTilt);
                }

                Tracer.TraceEnd(LogLevel.VERBOSE);
                if (!viewModel.Controls.Any()) return null;
                return viewModel;
            }

            /// <summary>
            /// Expanded states are saved first, while Groups still holds the groups.
            /// </summary>
            public void ClearControls()
            {
                foreach (var g in Groups)
                {
                    Properties.Settings.Default.ControlGroupsExpanded[g.Title] = g.Expanded;
                }
                Properties.Settings.Default.Save();

                // Detached so that clearing the list leaves the persisted order untouched.
                Groups.CollectionChanged -= GroupsOnCollectionChanged;

                foreach (var g in Groups)
                {
                    // Disposing a group disposes its disposable controls; for
                    // DiscreteValueViewModel this removes its event handlers.
                    g.Dispose();
                }
                Groups.Clear();
                AdvertVisibility = true;
                _captureControl = null;
                // The profile view model's reference is cleared as well, so the profile commands
                // need another InitControls call before they can be used.
                CPCViewModel.CaptureControl = null;
            }
            public bool AdvertVisibility
            {
                get { return _advertVisibility; }
                set
                {
                    if (value == _advertVisibility) return;
                    _advertVisibility = value;
                    OnPropertyChanged("AdvertVisibility");
                }
            }

            public bool ControlsEnabled
            {
                get { return _controlsEnabled; }
                set
                {
                    if (value == _controlsEnabled) return;
                    _controlsEnabled = value;
                    OnPropertyChanged("ControlsEnabled");
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
            public AdvertViewModel AdvertViewModel { get; private set; }

            private void OnPropertyChanged(string propertyName)
            {
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

            /// <summary>
            /// Creates or overwrites the file, then writes a "[camera name]" header line followed
            /// by the capture control's own state; it needs the capture control set by
            /// InitControls.
            /// </summary>
            public void WriteControlState(string filename)
            {
                using (var fs = System.IO.File.Create(filename))
                using (var sw = new System.IO.StreamWriter(fs))
                {
                    sw.WriteLine("[" + _cameraName + "]");
                    _captureControl.WriteState(sw);
                }
            }
        }
}
