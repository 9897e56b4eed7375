// Stand-in for Xam.Plugin.Geolocator, which no registry here serves: the phone's GPS device.
// Its position is the setting ESCOLA_GPS ("latitude,longitude", invariant culture), with a default.
// While it listens it reports a first position soon after listening starts, then one every
// minimumTime, until it is stopped.
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position)
        {
            Position = position;
        }

        public Position Position { get; }
    }

    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }
        bool IsListening { get; }
        event EventHandler<PositionEventArgs> PositionChanged;
        Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance);
        Task<bool> StopListeningAsync();
        Task<Position> GetPositionAsync(TimeSpan? timeout = null);
    }
}

namespace Plugin.Geolocator
{
    public class Geolocator : IGeolocator
    {
        Timer timer;

        public double DesiredAccuracy { get; set; }

        public bool IsListening => timer != null;

        public event EventHandler<PositionEventArgs> PositionChanged;

        public Position Current()
        {
            var setting = (Environment.GetEnvironmentVariable("ESCOLA_GPS") ?? "-23.5505,-46.6333").Split(',');
            return new Position(double.Parse(setting[0], CultureInfo.InvariantCulture), double.Parse(setting[1], CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// minimumDistance is ignored in this stub, which reports on the timer alone; the plugin
        /// also waits until the device has moved that far before reporting.
        /// </summary>
        public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance)
        {
            lock (this)
            {
                if (timer == null)
                    timer = new Timer(_ => PositionChanged?.Invoke(this, new PositionEventArgs(Current())), null, TimeSpan.FromMilliseconds(500), minimumTime);
            }
            return Task.FromResult(true);
        }

        public Task<bool> StopListeningAsync()
        {
            lock (this)
            {
                timer?.Dispose();
                timer = null;
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// The timeout is ignored here: the stub answers at once from ESCOLA_GPS or its default,
        /// where the plugin waits for a real fix and can time out.
        /// </summary>
        public Task<Position> GetPositionAsync(TimeSpan? timeout = null)
        {
            return Task.FromResult(Current());
        }
    }

    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new Geolocator();
    }
}
