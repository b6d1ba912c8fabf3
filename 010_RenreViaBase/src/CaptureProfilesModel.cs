using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

namespace RenreVia.Base
{
    public static class CaptureProfilesModel
    {
        /// <summary>
        /// Get the capture profile list
        /// </summary>
        /// <returns></returns>
        public static List<string> GetCaptureProfileList()
        {
            // Looking up the folder also creates it and copies older profiles across on first use.
            DirectoryInfo di = new DirectoryInfo(CaptureProfilesModel.GetCaptureProfileFolder());
            FileInfo[] files = di.GetFiles("*.ini");
            // Passing null as the extension strips ".ini", so "Default (ASI120MC).ini" becomes
            // "Default (ASI120MC)". Only the top folder is searched.
            return (from fi in files select Path.ChangeExtension(fi.Name, null)).ToList();
        }

        /// <summary>
        /// Get a list of profile info objects matching the given camera given
        /// </summary>
        /// <param name="cameraName"></param>
        /// <returns></returns>
        public static IEnumerable<CaptureProfileInfo> GetCameraProfileList(string cameraName)
        {
            var profs = GetCaptureProfileList();
            foreach (var profileName in profs)
            {
                // A name without a trailing ")" carries no camera name and is never shown bold.
                if (!profileName.EndsWith(")"))
                {
                    yield return new CaptureProfileInfo(profileName, "Unknown Camera", profileName, false);
                }
                else
                {
                    // Scan backwards and count brackets so the camera part is the last balanced
                    // group. In "Default (Gain 47) (ASI120MC)" the count returns to zero at the
                    // "(" before ASI120MC, so the camera is "ASI120MC" and the profile is "Default
                    // (Gain 47) ".
                    int bracketLevel = 0;
                    for (var pos = profileName.Length - 1; pos >= 0; pos--)
                    {
                        var c = profileName[pos];
                        if (c == ')')
                        {
                            bracketLevel++;
                        }
                        else if (c == '(')
                        {
                            bracketLevel--;
                            // If the brackets never balance, nothing is returned for this file.
                            if (bracketLevel == 0)
                            {
                                // Matching bracket, accept
                                var camName = profileName.Substring(pos + 1, profileName.Length - pos - 2);
                                // The length Length - pos - 2 drops the "(" and the final ")".
                                // Bold is decided by comparing the untrimmed camera name with
                                // cameraName.
                                yield return new CaptureProfileInfo(profileName.Substring(0, pos), camName, profileName, camName == cameraName);
                                // Don't allow nested brackets (e.g. "Default (Gain 47) (ASI120MC)"
                                break;
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Upgrade capture Profiles which are being imported from prior or
        /// legacy settings files.
        /// </summary>
        /// <param name="dictionary"></param>
        public static void UpgradeCaptureProfiles(Dictionary<string, CaptureProfile> dictionary)
        {
            // Each profile is converted on its own, so one failure is logged and the rest still
            // run.
            foreach (var name in dictionary.Keys)
            {
                try
                {
                    UpgradeCaptureProfile(name, dictionary[name]);
                }
                catch (Exception ex)
                {
                    RenreVia.Base.Utilities.Logger.Error(ex, "Updating capture profile", null, true);
                }
            }
        }

        /// <summary>
        /// Upgrade the stored data for a capture profile which was
        /// present in the old settings and which has now moved to
        /// a new storage mechanism
        /// </summary>
        /// <param name="name"></param>
        /// <param name="captureProfile"></param>
        private static void UpgradeCaptureProfile(string name, CaptureProfile captureProfile)
        {
            // File.Create overwrites any existing profile with the same name. Lines are written as
            // key=value, with camera properties first, then pin properties, then video properties.
            using (var fs = File.Create(MakeProfileFileName(name)))
            using (var sw = new StreamWriter(fs))
            {
                foreach (var key in captureProfile.CameraProperties.Keys)
                {
                    sw.WriteLine($"{key}={captureProfile.CameraProperties[key]}");
                }
                foreach (var key in captureProfile.PinProperties.Keys)
                {
                    sw.WriteLine($"{key}={captureProfile.PinProperties[key]}");
                }
                foreach (var key in captureProfile.VideoProcProperties.Keys)
                {
                    sw.WriteLine($"{key}={captureProfile.VideoProcProperties[key]}");
                }
            }
        }

        /// <summary>
        /// Get the full path to the capture profile with the given name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string MakeProfileFileName(string name)
        {
            // Invalid characters become '_', so different names can map to the same file, e.g.
            // "a/b" and "a_b".
            name = FixBadChars(name);
            return Path.Combine(GetCaptureProfileFolder(), name + ".ini");
        }

        /// <summary>
        /// Get the folder used for storing profile data. If this
        /// does not exist, create it (copy from its old location
        /// for existing users)
        /// </summary>
        /// <returns></returns>
        private static string GetCaptureProfileFolder()
        {
            // The folder is in the per-user roaming application data folder.
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RenreVia\\CaptureProfiles");
            // Copying only happens when the new folder is missing. Once it exists, the older
            // folder is never read again.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
                // Copy any existing profiles so they aren't lost
                var oldPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "dormeria\\RenreVia\\CaptureProfiles");
                if (Directory.Exists(oldPath))
                {
                    var oldStuff = new DirectoryInfo(oldPath);
                    foreach (var fi in oldStuff.GetFiles())
                    {
                        // CopyTo does not overwrite, which is fine here because the folder was
                        // just created and is empty.
                        fi.CopyTo(Path.Combine(path, fi.Name));
                    }
                }
            }
            return path;
        }

        /// <summary>
        /// Remove anything dodgy from the given name to make it safe as a filename
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private static string FixBadChars(string name)
        {
            List<char> badChars = new List<char>(Path.GetInvalidFileNameChars());
            badChars.AddRange(Path.GetInvalidPathChars());
            return badChars.Aggregate(name, (current, c) => current.Replace(c, '_'));
        }

        /// <summary>
        /// If any entries in the "default profile" list point to profiles which
        /// no longer exist, they will cause confusion so clean them up
        /// </summary>
        public static void CleanupMissingDefaultProfiles()
        {
            // The entries are copied with ToList first because the loop changes the dictionary.
            foreach (var keyValuePair in Properties.Settings.Default.DefaultProfilesByCamera.ToList())
            {
                var prof = keyValuePair.Value;
                // Empty entries already mean "no default" and are skipped.
                if (!string.IsNullOrEmpty(prof) && !File.Exists(MakeProfileFileName(prof)))
                {
                    // The entry is set to an empty string, not removed, so
                    // GetDefaultProfileForCamera later returns "" rather than null.
                    Properties.Settings.Default.DefaultProfilesByCamera[keyValuePair.Key] = "";
                }
            }
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Set the name of the default profile for the given device
        /// </summary>
        /// <param name="deviceName"></param>
        /// <param name="profileName"></param>
        public static void SetDefaultProfile(string deviceName, string profileName)
        {
            if (!Properties.Settings.Default.DefaultProfilesByCamera.ContainsKey(deviceName))
            {
                Properties.Settings.Default.DefaultProfilesByCamera.Add(deviceName, "");
            }
            // A null profile name is stored as "".
            Properties.Settings.Default.DefaultProfilesByCamera[deviceName] = profileName ?? "";
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Get the default profile for a camera by name, or null if no
        /// default is set.
        /// </summary>
        /// <param name="deviceName"></param>
        /// <returns></returns>
        public static string GetDefaultProfileForCamera(string deviceName)
        {
            // A null device name returns null without looking anything up.
            if (deviceName == null)
            {
                return null;
            }
            string ret = null;
            Properties.Settings.Default.DefaultProfilesByCamera.TryGetValue(deviceName, out ret);
            return ret;
        }

        /// <summary>
        /// Delete the capture profile of the given name
        /// </summary>
        /// <param name="fileName"></param>
        public static void Delete(string fileName)
        {
            // The name goes through the same character mapping used when saving, so the matching
            // file is found.
            var name = MakeProfileFileName(fileName);
            if (File.Exists(name))
            {
                File.Delete(name);
            }
        }

        /// <summary>
        /// The name used for auto-saved profiles
        /// </summary>
        public static string AutoSaveProfileName => "_autosave";
    }
}
