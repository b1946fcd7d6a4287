namespace GarleTro.DownloadHelpers
{
    /// <summary>
    /// How far a download is: bytes and megabytes, percentage and average rate in KB/s.
    /// </summary>
    public class FileDownloadProgress
    {
        public string FileUrl { get; set; }
        public bool FirstTimeProgressChanged { get; set; }
        public int ProgressPercentage { get; set; }
        public long BytesReceived { get; set; }
        public double MegaBytesReceived { get; set; }
        public double TotalMegaBytesToReceive { get; set; }
        public double AverageDownloadRate { get; set; }
    }
}
