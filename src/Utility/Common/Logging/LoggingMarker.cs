/*
 * A named tag whose ToString gives the name it was built with, as Log.Timing prints it in
 * brackets.
 */
namespace TrackIt.Utility.Common.Logging
{
    public sealed class LoggingMarker
    {
        private readonly string _name;

        public LoggingMarker(string name)
        {
            _name = name;
        }

        public override string ToString()
        {
            return _name;
        }
    }
}
