/*
 * Wraps the gpsapi.dll GPS driver. Open gets a device handle through GPSOpenDevice. Read fills a
 * native position block and copies each field the driver flags as valid into the public Data
 * snapshot. Close releases the handle. Device and Data are the state shared across these calls,
 * and Read and Close hand Device.Handle straight to the driver, so Open must succeed first. Each
 * Read allocates zero-filled unmanaged memory through Utils, marshals a GPS_DATA with its version
 * and size set, and frees that block on both its failure and success paths.
 */
using System;
using System.Runtime.InteropServices;

namespace Navigator
{
    public class GPS
    {
        /// <summary>
        /// Bit flags tested against dwValidFields after a read; a set bit means the driver filled
        /// the matching GPS_DATA field, so a value of 0x00000806 marks latitude, longitude and
        /// satellite count as present.
        /// </summary>
        private const int GPS_VALID_UTC_TIME                                    = 0x00000001;
        private const int GPS_VALID_LATITUDE                                    = 0x00000002;
        private const int GPS_VALID_LONGITUDE                                   = 0x00000004;
        private const int GPS_VALID_SPEED                                       = 0x00000008;
        private const int GPS_VALID_HEADING                                     = 0x00000010;
        private const int GPS_VALID_MAGNETIC_VARIATION                          = 0x00000020;
        private const int GPS_VALID_ALTITUDE_WRT_SEA_LEVEL                      = 0x00000040;
        private const int GPS_VALID_ALTITUDE_WRT_ELLIPSOID                      = 0x00000080;
        private const int GPS_VALID_POSITION_DILUTION_OF_PRECISION              = 0x00000100;
        private const int GPS_VALID_HORIZONTAL_DILUTION_OF_PRECISION            = 0x00000200;
        private const int GPS_VALID_VERTICAL_DILUTION_OF_PRECISION              = 0x00000400;
        private const int GPS_VALID_SATELLITE_COUNT                             = 0x00000800;
        private const int GPS_VALID_SATELLITES_USED_PRNS                        = 0x00001000;
        private const int GPS_VALID_SATELLITES_IN_VIEW                          = 0x00002000;
        private const int GPS_VALID_SATELLITES_IN_VIEW_PRNS                     = 0x00004000;
        private const int GPS_VALID_SATELLITES_IN_VIEW_ELEVATION                = 0x00008000;
        private const int GPS_VALID_SATELLITES_IN_VIEW_AZIMUTH                  = 0x00010000;
        private const int GPS_VALID_SATELLITES_IN_VIEW_SIGNAL_TO_NOISE_RATIO    = 0x00020000;
        
        /// <summary>
        /// Handle and open flag for the driver; Read and Close pass Device.Handle on every call.
        /// </summary>
        public DEVICE Device;
        /// <summary>
        /// Last decoded fix that callers read; fields not flagged valid in a later Read keep their
        /// earlier values.
        /// </summary>
        public DATA Data;

        /// <summary>
        /// Starts closed with a zero handle, so the first Open performs a GPSOpenDevice call.
        /// </summary>
        public GPS()
        {
            Device.Opened = false;
            Device.Handle = IntPtr.Zero;
        }

        /// <summary>
        /// The driver calls return an Int32 that Close and Read treat as success only when it is
        /// zero.
        /// </summary>
        [DllImport("gpsapi.dll")]
        static extern IntPtr GPSOpenDevice(IntPtr hNewLocationData, IntPtr hDeviceStateChange, String szDeviceName, Int32 dwFlags);
        [DllImport("gpsapi.dll")]
        static extern Int32 GPSCloseDevice(IntPtr hGPSDevice);
        [DllImport("gpsapi.dll")]
        static extern Int32 GPSGetPosition(IntPtr hGPSDevice, IntPtr pGPSPosition, Int32 dwMaximumAge, Int32 dwFlags);
        [DllImport("gpsapi.dll")]
        static extern Int32 GPSGetDeviceState(IntPtr pGPSDevice);

        /// <summary>
        /// Clears Data on every call, even when the device is already open, and calls the driver
        /// only when not yet open. The return value is the resulting open state, so a repeated call
        /// on an open device returns true without touching the handle.
        /// </summary>
        public bool Open()
        {
            Data.Reset();
            if (!Device.Opened)
            {
                // The two zero handles mean no notification events are passed. A zero handle back
                // is a failed open, which leaves the device closed.
                Device.Handle = GPSOpenDevice(IntPtr.Zero, IntPtr.Zero, null, 0);
                Device.Opened = Device.Handle != IntPtr.Zero;
            }
            return Device.Opened;
        }

        /// <summary>
        /// Opened is set to false before the driver call, so the device counts as closed even when
        /// GPSCloseDevice reports failure and false is returned; Handle keeps its old value.
        /// </summary>
        public bool Close()
        {
            Device.Opened = false;
            if (GPSCloseDevice(Device.Handle) != 0)
                return false;
            return true;
        }

        /// <summary>
        /// Returns false only when GPSGetPosition fails, leaving Data as it was; LocalAlloc can
        /// also throw OutOfMemoryException. A true result means the driver answered, and Data.valid
        /// then says whether at least three satellites were counted.
        /// </summary>
        public bool Read()
        {
            // Speed is stored as the driver value times 1.85, so 10 becomes 18.5. Heading is
            // updated only when that stored speed is at least 4: a driver speed of 2 gives 3.7 and
            // the previous heading is kept.
            GPS_DATA gpsdata = new GPS_DATA();

            // Initializing
            gpsdata.dwVersion = 1; // The initial version of this structure, defined by this file is set to 1
            gpsdata.dwSize = Marshal.SizeOf(typeof(GPS_DATA)); // The initial size of the structure
            // Getting pointer
            IntPtr ptr = Utils.LocalAlloc(Marshal.SizeOf(typeof(GPS_DATA)));
            
            // Marshalling
            Marshal.StructureToPtr(gpsdata, ptr, false);
            
            // Getting position
            if (GPSGetPosition(Device.Handle, ptr, 600000, 0) != 0)
            {
                // Freed here because this early return skips the free near the end of the method.
                Utils.LocalFree(ptr);
                return false;
            }

            // Unmarshalling
            gpsdata = (GPS_DATA)Marshal.PtrToStructure(ptr, typeof(GPS_DATA));

            // Getting the satellites
            if ((gpsdata.dwValidFields & GPS_VALID_SATELLITE_COUNT) != 0)
                Data.satellitesUsed = gpsdata.dwSatelliteCount;

            // Getting the latitude
            if ((gpsdata.dwValidFields & GPS_VALID_LATITUDE) != 0)
                Data.latitude = gpsdata.dblLatitude;
            
            // Getting the longitude
            if ((gpsdata.dwValidFields & GPS_VALID_LONGITUDE) != 0)
                Data.longitude = gpsdata.dblLongitude;

            // Getting the height
            if ((gpsdata.dwValidFields & GPS_VALID_ALTITUDE_WRT_SEA_LEVEL) != 0)
                Data.height = gpsdata.flAltitudeWRTSeaLevel;

            // Getting the speed. Sometimes it is in km/h, sometimes in knots...
            if ((gpsdata.dwValidFields & GPS_VALID_SPEED) != 0)
                Data.speed = gpsdata.flSpeed*1.85;

            // Getting the heading. Only take it into account if we're moving at least at 4 km/h
            if ((gpsdata.dwValidFields & GPS_VALID_HEADING) != 0 && Data.speed>=4)
                Data.heading = gpsdata.flHeading;

            // Check that the necessary data is there
            if (Data.satellitesUsed >= 3)
                Data.valid = true;
            else
                Data.valid = false;

            // Free the pointer
            Utils.LocalFree(ptr);

            // Reached whenever the driver call succeeded, even with too few satellites: a count of
            // 2 still returns true with Data.valid false.
            return true;
        }

        /// <summary>
        /// These enums use the default int base, so each occupies one 32-bit slot in GPS_DATA's
        /// sequential layout.
        /// </summary>
        enum FixQuality
        {
            Unknown = 0,
            Gps = 1,
            DGps = 2
        }

        enum FixType
        {
            Unknown = 0,
            XyD = 1,
            XyzD = 2
        }

        enum FixSelection
        {
            Unknown = 0,
            Auto = 1,
            Manual = 2
        }
        
        /// <summary>
        /// Twelve ints declared in order give an inline block of twelve 32-bit values inside
        /// GPS_DATA, which lets the marshaller copy a fixed-size satellite table without an array.
        /// </summary>
        internal struct SatelliteArray
        {
            int v1;
            int v2;
            int v3;
            int v4;
            int v5;
            int v6;
            int v7;
            int v8;
            int v9;
            int v10;
            int v11;
            int v12;

            /// <summary>
            /// Always 12, matching the number of declared fields.
            /// </summary>
            public int Count { get { return 12; } }

            /// <summary>
            /// Maps index 0 to v1 through 11 to v12; any other index throws
            /// ArgumentOutOfRangeException.
            /// </summary>
            public int this[int value]
            {
                get
                {
                    switch (value)
                    {
                        case 0:
                            return v1;
                        case 1:
                            return v2;
                        case 2:
                            return v3;
                        case 3:
                            return v4;
                        case 4:
                            return v5;
                        case 5:
                            return v6;
                        case 6:
                            return v7;
                        case 7:
                            return v8;
                        case 8:
                            return v9;
                        case 9:
                            return v10;
                        case 10:
                            return v11;
                        case 11:
                            return v12;
                        default:
                            throw new ArgumentOutOfRangeException("value must be 0 - 11");
                    }
                }
            }
        }

        /// <summary>
        /// Sequential layout makes the field order the byte order of the block passed to
        /// GPSGetPosition, so fields must not be reordered or resized.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        class GPS_DATA
        {
            /// <summary>
            /// Read also sets dwVersion to 1 and dwSize to the marshalled size before each call.
            /// </summary>
            internal int dwVersion = 1;
            internal int dwSize;
            internal int dwValidFields;
            internal int dwFlags;
            internal SystemTime stUTCTime = new SystemTime();
            internal double dblLatitude;
            internal double dblLongitude;
            internal Single flSpeed;
            internal Single flHeading;
            internal double dblMagneticVariation;
            internal Single flAltitudeWRTSeaLevel;
            internal Single flAltitudeWRTEllipsoid;
            internal FixQuality fixQuality;
            internal FixType fixType;
            internal FixSelection selectionType;
            internal Single flPositionDilutionOfPrecision;
            internal Single flHorizontalDilutionOfPrecision;
            internal Single flVerticalDilutionOfPrecision;
            internal Int32 dwSatelliteCount;
            internal SatelliteArray rgdwSatellitesUsedPRNs = new SatelliteArray();
            internal Int32 dwSatellitesInView;
            internal SatelliteArray rgdwSatellitesInViewPRNs = new SatelliteArray();
            internal SatelliteArray rgdwSatellitesInViewElevation = new SatelliteArray();
            internal SatelliteArray rgdwSatellitesInViewAzimuth = new SatelliteArray();
            internal SatelliteArray rgdwSatellitesInViewSignalToNoiseRatio = new SatelliteArray();
        }

        /// <summary>
        /// Eight Int16 fields, sixteen bytes, embedded inline at the start of GPS_DATA's time slot.
        /// </summary>
        internal struct SystemTime
        {
            internal Int16 year;
            internal Int16 month;
            internal Int16 dayOfWeek;
            internal Int16 day;
            internal Int16 hour;
            internal Int16 minute;
            internal Int16 second;
            internal Int16 millisecond;
        }

        /// <summary>
        /// Public copy of the last fix; valid is true only when satellitesUsed is at least three.
        /// </summary>
        public struct DATA
        {
            public bool valid;
            public double latitude;
            public double longitude;
            public double height;
            public Int32 satellitesUsed;
            public double heading;
            public double speed;

            /// <summary>
            /// Zeroes every field except heading, which therefore survives an Open.
            /// </summary>
            public void Reset()
            {
                valid = false;
                latitude = 0;
                longitude = 0;
                height = 0;
                satellitesUsed = 0;
                speed = 0;
            }
        }

        /// <summary>
        /// Opened mirrors whether Handle came back non-zero from the last open.
        /// </summary>
        public struct DEVICE
        {
            public bool Opened;
            public IntPtr Handle;
        }

        public class Utils
        {
            public Utils()
            {

            }

            /// <summary>
            /// Requests zero-initialized memory, so unfilled bytes of the marshalled block read as
            /// zero; a zero pointer from the OS becomes an OutOfMemoryException.
            /// </summary>
            public static IntPtr LocalAlloc(Int32 byteCount)
            {
                IntPtr ptr = Win32.LocalAlloc(Win32.LMEM_ZEROINIT, byteCount);
                if (ptr == IntPtr.Zero)
                    throw new OutOfMemoryException();
                return ptr;
            }

            /// <summary>
            /// LocalFree returns zero on success, so any other result is thrown as an
            /// ArgumentException.
            /// </summary>
            public static void LocalFree(IntPtr hMem)
            {
                IntPtr hPtr = Win32.LocalFree(hMem);
                if (hPtr != IntPtr.Zero)
                    throw new ArgumentException();
            }
        }

        public class Win32
        {
            public const Int32 LMEM_ZEROINIT = 0x0040;

            /// <summary>
            /// Both functions are imported from coredll.dll by ordinal rather than by name, with
            /// SetLastError so the Win32 error code is kept.
            /// </summary>
            [DllImport("coredll.dll", EntryPoint = "#33", SetLastError = true)]
            public static extern IntPtr LocalAlloc(int flags, int byteCount);
            [DllImport("coredll.dll", EntryPoint = "#36", SetLastError = true)]
            public static extern IntPtr LocalFree(IntPtr hMem);
        }
    }
}
