namespace TrackIt.Utility.Common.Logging
{
    /// <summary>
    /// Measures the time of a logged call; started when made.
    /// </summary>
    public sealed class Stopwatch
    {
        private readonly System.Diagnostics.Stopwatch _stopwatch = System.Diagnostics.Stopwatch.StartNew();

        public long ElapsedMilliseconds
        {
            get { return _stopwatch.ElapsedMilliseconds; }
        }

        public void Stop()
        {
            _stopwatch.Stop();
        }
    }
}
