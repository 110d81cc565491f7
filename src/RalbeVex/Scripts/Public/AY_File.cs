/*
 * Reads and writes text files under the app's persistent data path. An optional base64 form is
 * marked by encryptHead, and reading detects it on its own, so a reader need not know how a file
 * was written. The class also loads text assets from Resources, hashes strings to hex MD5 and
 * empties directories.
 */
using UnityEngine;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace RalbeVex.Public
{
    public static class AY_File
    {
        // Head of a file written with encrypt: the rest is the content in base64.
        private const string encryptHead = "AYE1:";

        public static string GetInternalStoragePath()
        {
            return Application.persistentDataPath;
        }

        public static string GetExternalStoragePath()
        {
            return Path.Combine(Application.persistentDataPath, "external");
        }

        public static string ReadFromResources(string path)
        {
            TextAsset textAsset = Resources.Load<TextAsset>(path);
            // A missing asset gives an empty string, not null.
            return textAsset != null ? textAsset.text : string.Empty;
        }

        public static string ReadFromFile(string fileName)
        {
            return ReadFromFile(fileName, GetInternalStoragePath());
        }

        public static string ReadFromFile(string fileName, string dirPath)
        {
            // Leading slashes are stripped so Path.Combine does not treat the name as rooted and
            // drop dirPath; "/save/a.txt" ends up under dirPath/save.
            string path = Path.Combine(dirPath, fileName.TrimStart('/'));
            if (!File.Exists(path))
            {
                return string.Empty;
            }

            string content = File.ReadAllText(path);
            if (content.StartsWith(encryptHead))
            {
                content = Encoding.UTF8.GetString(Convert.FromBase64String(content.Substring(encryptHead.Length)));
            }
            return content;
        }

        public static void WriteToFile(string fileName, string content, bool encrypt = false)
        {
            WriteToFile(fileName, GetInternalStoragePath(), content, encrypt);
        }

        public static void WriteToFile(string fileName, string dirPath, string content, bool encrypt)
        {
            string path = Path.Combine(dirPath, fileName.TrimStart('/'));
            // Creates any missing parent folders, including folders inside fileName.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            if (encrypt)
            {
                // Content "hi" is stored as encryptHead followed by "aGk=".
                content = encryptHead + Convert.ToBase64String(Encoding.UTF8.GetBytes(content));
            }
            File.WriteAllText(path, content);
        }

        public static string MD5Encrypt(string s)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(s));
                StringBuilder sb = new StringBuilder();
                foreach (byte b in hash)
                {
                    // Two lowercase hex digits per byte give a 32-character string.
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }

        public static void DirectoryClear(string dirPath)
        {
            DirectoryInfo dir = new DirectoryInfo(dirPath);
            if (!dir.Exists)
            {
                return;
            }
            // Empties the folder but keeps it; a missing folder is left alone.
            foreach (FileInfo file in dir.GetFiles())
            {
                file.Delete();
            }
            foreach (DirectoryInfo subDir in dir.GetDirectories())
            {
                subDir.Delete(true);
            }
        }
    }
}
