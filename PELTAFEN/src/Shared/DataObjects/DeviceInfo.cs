using Newtonsoft.Json;
using System;

namespace PELTAFEN.Shared.DataObjects
{
    #region contract classes

    /// <summary>
    /// Device information that can be POCO'd across platform as a JSON string.
    ///  This references the mobile devices table.
    /// </summary>
    public class DeviceInfo
    {

        /// <summary>
        /// The app name, always scores
        /// </summary>
        public string App { get { return "scores"; } }

        /// <summary>
        /// Unique mobile device identifier of this mobile device less than 32 characters.
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// The Platform for the mobile device, wp|droid|ios. 
        /// </summary>
        public string Platform { get; set; }

        /// <summary>
        /// UUID of this mobile device. Android only.
        /// </summary>
        public string UUID { get; set; }

        /// <summary>
        /// Model of this mobile device. 
        /// </summary>
        public string Model { get; set; }

        /// <summary>
        /// Version of this mobile device. 
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Hard coded to us-EN for now. 
        /// </summary>
        public string Locale { get; set; }

        /// <summary>
        /// The current time zone with the saving factored over the standard time zone.
        /// </summary>
        public string TimeZone { get; set; }

        /// <summary>
        /// Our generated push token for this device.
        /// </summary>
        public string PushToken { get; set; }

        /// <summary>
        /// Date this device last registered.
        /// </summary>
        public string LastRegistered { get; set; }

    }

    /// <summary>
    /// GPS Location information that can be POCO'd across platform as a JSON string.
    /// </summary>
    public class GpsLocation
    {
        /// <summary>
        /// The altitude at the current location if available.
        /// </summary>
        public double Altitude { get; set; }
        /// <summary>
        /// The longitude of this method.
        /// </summary>
        public double Longitude { get; set; }
        /// <summary>
        /// The latitude of this method.
        /// </summary>
        public double Latitude { get; set; }
        /// <summary>
        /// The current course of the device.
        /// </summary>
        public double Course { get; set; }
        /// <summary>
        /// The speed at the current location.
        /// </summary>
        public double Speed { get; set; }

        /// <summary>
        /// Leaves Course, Speed and Altitude at 0, not the -1 the other constructor uses.
        /// Newtonsoft.Json builds instances through this constructor, so a location deserialized
        /// without those fields reads them as a measured zero.
        /// </summary>
        public GpsLocation()
        {

        }

        public GpsLocation(double lat, double lng)
        {
            Latitude = lat;
            Longitude = lng;
            // -1 marks course, speed and altitude as not supplied, since only latitude and
            // longitude are known through this constructor and 0 is a real value for each.
            Course = -1;
            Speed = -1;
            Altitude = -1;
        }
    }

    /// <summary>
    /// Define our geo fences that are uniquely identifiable singletons.
    /// </summary>
    public class GeoFence
    {
        /// <summary>
        /// The current latitude in a double format.
        /// </summary>
        public double Latitude { get; set; }

        /// <summary>
        /// The current longitude in a double format.
        /// </summary>
        public double Longitude { get; set; }

        /// <summary>
        /// The radius in meters of the geofence.
        /// </summary>
        public Double Radius { get; set; }

        /// <summary>
        /// The name of the request handler that handles raised events from this area.
        /// Sample name: NearMe
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// The parameterless constructor lets Newtonsoft.Json create the object and fill properties
        /// by name. Name stays null and the radius and coordinates stay 0 until set.
        /// </summary>
        public GeoFence()
        { }

        /// <summary>
        /// Arguments run name, radius, latitude, longitude. Radius sits between the name and the
        /// coordinates, so positional calls with four numbers-and-name are easy to misorder.
        /// </summary>
        public GeoFence(string nameIdentifier, double radius, double latitude, double longitude)
        {
            this.Name = nameIdentifier;
            this.Radius = radius;
            this.Latitude = latitude;
            this.Longitude = longitude;
        }
    }

    #endregion
}
