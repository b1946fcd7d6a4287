namespace IxneVia.Client.CommonUtils.CommandLine
{
        public sealed class Extract7ZCommand
        {

        /// <summary>
        /// Names of the switches read by the extract command.
        /// </summary>
        public sealed class Switch
        {
            /// <summary>
            /// Relative Path & filename ( e.g. image/test.png
            /// </summary>
            public const string kExtractFilePath = "file";

            /// <summary>
            /// Destionation folder where extracted file will be saved (e.g. c:/temp)
            /// </summary>
            public const string kExtractDestinationFodler = "output-folder";
        };

        public enum ErrorExitCode
        {
            /// <summary>
            /// Codes start at 1001, just past the largest helper exit code of 1000. Missing7zDll is
            /// therefore 1002.
            /// </summary>
            ArgumentError = 1001,
            Missing7zDll
        }
    }
}
