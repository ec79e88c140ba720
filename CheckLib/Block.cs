using System;
using System.IO;

namespace CheckLib
{
    public static class Block
    {
        public const string BLOCK_STATUS_FILE_NAME = "74726471647B7A6D7B7D.status";

        private static string GetAppDataPath()
        {
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // Ends with a separator so the file name can be appended directly.
            return appData + Path.DirectorySeparatorChar + "Solneno" + Path.DirectorySeparatorChar;
        }

        public static bool GetBlockStatus()
        {
            return File.Exists(GetAppDataPath() + BLOCK_STATUS_FILE_NAME);
        }

        public static void SetBlockStatus()
        {
            if (!Directory.Exists(GetAppDataPath()))
            {
                Directory.CreateDirectory(GetAppDataPath());
            }

            if (!File.Exists(GetAppDataPath() + BLOCK_STATUS_FILE_NAME))
            {
                string fileName = GetAppDataPath() + BLOCK_STATUS_FILE_NAME;
                // Closed at once so no handle stays open; only the file's existence matters, so it
                // stays empty.
                File.CreateText(fileName).Close();

                // OR keeps the attributes the file already has and adds Hidden.
                File.SetAttributes(fileName, File.GetAttributes(fileName) | FileAttributes.Hidden);
            }
        }

        public static void RemoveBlockStatus()
        {
            if (File.Exists(GetAppDataPath() + BLOCK_STATUS_FILE_NAME))
            {
                File.Delete(GetAppDataPath() + BLOCK_STATUS_FILE_NAME);
            }
        }
    }
}
