using System;

namespace IxneVia.Client.CommonUtils.SharedFramework
{
    public static class PathUtils
    {
        /// <summary>
        /// The folder a %NAME% path part stands for: the environment variable of that name, else
        /// the Environment.SpecialFolder of that name; the part itself when neither is known.
        /// </summary>
        public static string GetEnvironmentFolderPath(string path)
        {
            string name = path.Trim('%');
            string value = Environment.GetEnvironmentVariable(name);
            if (!string.IsNullOrEmpty(value))
                return value;

            Environment.SpecialFolder folder;
            if (Enum.TryParse(name, true, out folder))
                return Environment.GetFolderPath(folder);

            return path;
        }
    }
}
