using System.IO;

namespace ZendatixUtil
{
    public static class Computer
    {
        /// <summary>
        /// True when the folder exists or could be made; otherwise Melding is shown and false is
        /// returned. Backslashes become the system's separator, as the file calls read them under
        /// Mono with MONO_IOMAP.
        /// </summary>
        public static bool BestaatMyFiles(string Map, string Melding)
        {
            try
            {
                Directory.CreateDirectory(Map.Replace('\\', Path.DirectorySeparatorChar));
                return true;
            }
            catch
            {
                ZendatixMessageBoxNew.Show(Melding, "");
                return false;
            }
        }
    }
}
