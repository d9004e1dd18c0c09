namespace CCCWrap
{
    /// <summary>
    /// The progress file: ACTIVE with a percent while data is read, then SUCCESS or FAILURE.
    /// </summary>
    class Progress : FileBase
    {
        private static readonly string PROGRESS_FILE = DIR + "\\ccProg.$$$";

        // The number of packets a download is expected to read.
        public static int expectedSize;

        public string Status;
        public string Error;
        public string Description;
        public string DevCode;
        private int percent;

        public static void WriteActive(int n)
        {
            var p = new Progress();
            p.Status = "ACTIVE";
            p.percent = n * 100 / expectedSize;
            p.Write();
        }

        public void Write()
        {
            WriteDocument(PROGRESS_FILE, "progress", xmlns.progress.PROGRESS, xr => {
                xr.WriteElementString("status", Status);
                if (Status == "ACTIVE")
                    xr.WriteElementString("percent", percent.ToString());
                if (Status == "FAILURE")
                {
                    xr.WriteElementString("error", Error);
                    xr.WriteElementString("description", Description);
                    if (DevCode != null)
                        xr.WriteElementString("devcode", DevCode);
                }
            });
        }
    }
}
