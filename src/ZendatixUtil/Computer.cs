using System.IO;

namespace ZendatixUtil
{
    public static class Computer
    {
        /// <summary>
        /// True when the folder exists or could be made; otherwise Melding is shown and false is
        /// returned.
        /// </summary>
        public static bool BestaatMyFiles(string Map, string Melding)
        {
            try
            {
                Directory.CreateDirectory(Map);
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
