/*
 * Manages the update-settings files in the user's data folder. A missing or empty settings file is
 * seeded from a default copy beside the executable, then loaded as OnlineUpdateData through the
 * XML helper. Saving first backs up the current file, so a failed write can be put back from the
 * backup. Directory helpers create a folder and recursively copy files that don't yet exist at a
 * destination.
 */
using System;
using System.IO;    
using PPOnlineUpdate;

namespace PPUpdateProc
{
    /// <summary>
    /// 外部設定檔的存取
    /// </summary>
    class UserDataUtil
    {
        private const string SETTING_FILE_NAME = "Settings.dat";

        /// <summary>
        /// Returns true only when it created the directory; an existing directory and a failed
        /// creation both return false, so callers cannot tell those apart.
        /// </summary>
        public static bool CreatePathIfNotExist(string strPath)
        {
            try
            {
                if (!Directory.Exists(strPath))
                {
                    Directory.CreateDirectory(strPath);
                    return true;
                }
                return false;
            }
            catch (Exception )
            {
                return false;
            }
        }

        /// <summary>
        /// First run is judged only by whether UpdateSetting.dat is absent, so once
        /// LoadOnlineUpdateSetting has seeded the file this returns false.
        /// </summary>
        public static bool IsFirstRun()
        {
            string strSourcePath = App.UserDataFolder + @"\UpdateSetting.dat";
            if (!File.Exists(strSourcePath))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static OnlineUpdateData LoadOnlineUpdateSetting()
        {
            string strSourcePath = App.UserDataFolder + @"\UpdateSetting.dat";
            string strDefaultDataFile = "UpdateSetting.dat";
            //先檢查有無設定檔
            if (!File.Exists(strSourcePath))
            {
                // Seeds from the default file in the executable's folder; if that is absent,
                // File.Copy throws to the caller. The attributes are then reset to Normal so a
                // read-only flag carried by the copy does not block later saves.
                File.Copy(AppDomain.CurrentDomain.BaseDirectory + strDefaultDataFile, strSourcePath);
                //將檔案屬性設成一般檔案
                File.SetAttributes(strSourcePath, FileAttributes.Normal);
            }
            else
            {
                long nLength = 0;
                using (FileStream fs = File.OpenRead(strSourcePath))
                {
                    nLength = fs.Length;
                }

                // A zero-length file is treated like a missing one and replaced by the default, so
                // the XML reader never gets an empty string from here.
                if (nLength == 0)
                {
                    File.Delete(strSourcePath);
                    File.Copy(AppDomain.CurrentDomain.BaseDirectory + strDefaultDataFile, strSourcePath);
                    //將檔案屬性設成一般檔案
                    File.SetAttributes(strSourcePath, FileAttributes.Normal);
                }
            }
            // LoadObject can return null, for a file that vanished, or default(T) from the XML
            // reader, so callers must handle a null result.
            return (OnlineUpdateData)LoadObject<OnlineUpdateData>(strSourcePath);
        }

        public static void Save(OnlineUpdateData config)
        {
            SaveObject(App.UserDataFolder + @"\UpdateSetting.dat", config);
        }
        /// <summary>
        /// 先將細軟設定檔備份，再儲存成新的設定檔
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="objPath"></param>
        /// <param name="obj"></param>
        public static void SaveObject<T>(string objPath, T obj)
        {
            // One backup name is used whatever objPath is, so saves of different files share and
            // overwrite the same backup.
            string BackupPath = App.UserDataFolder + @"\BackupSettings.dat";

            try
            {
                // File.Replace moves the current file onto the backup path, so objPath no longer
                // exists until the new text is written; a missing objPath raises an IOException,
                // and the method returns without saving.
                if (File.Exists(BackupPath))
                    File.Replace(objPath, BackupPath, null);
                else
                    File.Copy(objPath, BackupPath);
            }
            catch (System.IO.IOException)
            {
                return;
            }
            string szXml = JSONHelper.SerializeToXML(obj);
            // An empty string means serialization failed; the method stops here, after the backup
            // step has already run.
            if(szXml.Length == 0)
            {
                return;
            }

            #region [ Write XML string into settings file ]

            try
            {
                using (StreamWriter fileWriter = File.CreateText(objPath))
                {
                    fileWriter.WriteLine(szXml);
                }
            }
            catch (System.UnauthorizedAccessException )
            {
                // Moves the backup back over objPath, restoring the settings as they were before
                // this save.
                File.Replace(BackupPath, objPath, null);
            }
            catch (System.ObjectDisposedException )
            {
                File.Replace(BackupPath, objPath, null);
            }
            catch (System.IO.IOException )
            {
                // The failure may happen before or after CreateText made the file, so restore by
                // Replace when it exists and by Copy otherwise.
                if (File.Exists(objPath))
                    File.Replace(BackupPath, objPath, null);
                else
                    File.Copy(BackupPath, objPath);
            }

            #endregion
        }

        /// <summary>
        /// Load XML string file into object.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="objPath"></param>
        /// <returns></returns>
        public static object LoadObject<T>(string objPath)
        {

            #region [ Read XML string from file ]

            // Only FileNotFoundException becomes null; a missing directory or parse failures other
            // than SerializationException still throw.
            try
            {
                T obj;

                using (StreamReader fileReader = File.OpenText(objPath))
                {
                    string xmlString = fileReader.ReadToEnd();
                    obj = JSONHelper.DeserializeFromXML<T>(xmlString);
                }

                return obj;
            }
            catch (FileNotFoundException)
            {
                return null;
            }
        }

        #endregion



        /// <summary>  
        /// 拷贝文件夹中的文件到另一个文件夹  
        /// </summary>  
        /// <param name="sourceFolder"></param>  
        /// <param name="destFolder"></param>  
        public static void CopyFolder(string sourceFolder, string destFolder)
        {
            // Files that already exist at the destination are kept, and errors on single files are
            // ignored so the copy goes on. A DirectoryNotFoundException ends the copy at that
            // level of the tree only.
            try
            {
                //获得源文件下所有文件  
                string[] files = Directory.GetFiles(sourceFolder);
                foreach (string file in files)
                {
                    string name = Path.GetFileName(file);
                    string dest = Path.Combine(destFolder, name);
                    if (!File.Exists(dest))
                    {
                        try
                        {
                            
                                File.Copy(file, dest);//复制文件  
                            
                        }
                        catch (Exception )
                        {
                        }
                    }
                }

                //获得文件夹中所有文件夹  
                string[] folders = Directory.GetDirectories(sourceFolder);
                foreach (string folder in folders)
                {
                    string name = Path.GetFileName(folder);
                    string dest = Path.Combine(destFolder, name);
                    // CreateDirectory does nothing if the folder exists, so copying into an
                    // existing tree is allowed.
                    Directory.CreateDirectory(dest);
                    CopyFolder(folder, dest);//构建目标路径，递归复制文件  
                }
            }
            catch (DirectoryNotFoundException )
            {
                //已經沒有子目錄
            }
        }  

    }
}
