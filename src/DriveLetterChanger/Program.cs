/*
 * With no arguments, the program queries every WMI Win32_Volume, prints each device ID with its
 * current drive letter, and tries to save that list as CurrentDrives.txt beside the executable.
 * With a file path argument, it loads that file into the shared fileData field and makes two
 * passes over the volumes. The first pass clears the letter of each volume the file maps, and the
 * second assigns the mapped letters. Clearing first lets a letter move between two listed volumes
 * without colliding with the volume that still holds it. getDriveLetterForDriveId does every
 * lookup and needs fileData set before it is called.
 */
using System;
using System.Linq;
using System.Text;
using System.Management;

namespace DriveLetterChanger
{
    class Program
    {
        /// <summary>
        /// Holds the whole mapping file text; it is set only in the argument branch and re-split by
        /// getDriveLetterForDriveId on every call.
        /// </summary>
        static string fileData;

        static void Main(string[] args)
        {
            try
            {
                if (args.Length == 0)
                {
                    Console.WriteLine("DriveLetterChanger v 1.0 (c) 2018 by U. Sellator, released under the GNU GPL V3.0 or later" + Environment.NewLine);
                    using (var searcher = new ManagementObjectSearcher("Select * from Win32_Volume"))
                    {
                        StringBuilder sb = new StringBuilder();
                        foreach (ManagementObject managementObject in searcher.Get())
                        {
                            // Writes the device ID, a tab, then the letter, which is empty when
                            // the volume has none, so the saved file matches the format the
                            // argument branch reads back.
                            sb.Append(managementObject["DeviceID"].ToString() + "\t" + managementObject["DriveLetter"] + Environment.NewLine);
                        }
                        Console.WriteLine(sb.ToString());

                        // Failures writing the file are swallowed, so the printed listing still
                        // stands.
                        try
                        {
                            string appDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                            string fileName = System.IO.Path.Combine(appDir, "CurrentDrives.txt");
                            System.IO.File.WriteAllText(fileName, sb.ToString());
                            Console.WriteLine("Current drive letter list written to application folder...");
                        }
                        catch { }

                    }
                }
                else
                {


                    fileData = System.IO.File.ReadAllText(args[0]);

                    using (var searcher = new ManagementObjectSearcher("Select * from Win32_Volume"))
                    {
                        foreach (ManagementObject managementObj in searcher.Get())
                        {
                            string deviceId = managementObj["DeviceID"].ToString();
                            string driveLetter = getDriveLetterForDriveId(deviceId);
                            if (!string.IsNullOrEmpty(driveLetter))
                            {
                                //Release letter first...

                                try
                                {
                                    // Refreshes the object's properties, and Put commits the
                                    // cleared letter to the volume; an error is reported and the
                                    // loop moves to the next volume.
                                    managementObj.Get();
                                    managementObj["DriveLetter"] = null;
                                    managementObj.Put();
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine("Error releaseing drive letter " + driveLetter + " :" + ex.Message);
                                }

                            }

                        }
                    }



                    // A new query is run so this pass works on the volumes as they are after their
                    // letters were released.
                    using (var searcher = new ManagementObjectSearcher("Select * from Win32_Volume"))
                    {
                        foreach (ManagementObject managementObj in searcher.Get())
                        {
                            string deviceId = managementObj["DeviceID"].ToString();
                            string driveLetter = getDriveLetterForDriveId(deviceId);
                            if (!string.IsNullOrEmpty(driveLetter))
                            {
                                try { 
                                    managementObj.Get();
                                    managementObj["DriveLetter"] = driveLetter;
                                    managementObj.Put();
                                }
                                catch(Exception ex)
                                {
                                    Console.WriteLine("Error setting drive letter " + driveLetter + " :" + ex.Message);
                                }

                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error:" + ex.Message + Environment.NewLine + ex.Source + Environment.NewLine + ex.StackTrace);
            }



        }

        static string getDriveLetterForDriveId(string driveId)
        {

            // Splitting on both CR and LF with empty entries removed accepts either line-ending
            // style.
            foreach (string line in fileData.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
            {
                // Lines beginning with # are treated as comments and skipped.
                if (!line.StartsWith("#"))
                {
                    // A tab at index 0 or no tab at all skips the line, so each entry needs a
                    // non-empty device ID before the tab.
                    if (line.IndexOf('\t') > 0)
                    {
                        var words = line.Split("\t".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        // Matching ignores case and the first matching line wins; for a line of
                        // the form ID, tab, "E:", words[1] is "E:".
                        if (words.Length > 1 && string.Compare(driveId, words[0], true) == 0)
                            return words[1];
                    }
                }
            }

            // An empty result marks the volume as unmapped, so both passes leave it untouched.
            return string.Empty;

        }
    }
}
