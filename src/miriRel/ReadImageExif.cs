using System;
using System.Linq;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;
using NLog;

namespace miriRel
{
    /// <summary>
    /// Reads the geotag an image carries in its EXIF GPS block.
    /// </summary>
    public class ReadImageExif
    {
        private Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// False when the file can not be read or has no GPS latitude, longitude and altitude.
        /// The heading is GPSImgDirection, north when the image does not record it.
        /// </summary>
        public bool ReadGeoTag(string fileName, out taldalixImagePosition position)
        {
            position = null;
            try
            {
                var directories = ImageMetadataReader.ReadMetadata(fileName);
                GpsDirectory gps = directories.OfType<GpsDirectory>().FirstOrDefault();
                GeoLocation location = gps?.GetGeoLocation();
                if (location == null || !gps.TryGetRational(GpsDirectory.TagAltitude, out Rational altitude))
                {
                    log.Warn("No GPS latitude, longitude and altitude in {0}", fileName);
                    return false;
                }

                position = new taldalixImagePosition()
                {
                    lat = location.Latitude,
                    lon = location.Longitude,
                    // AltitudeRef 1 means below sea level
                    alt = (gps.TryGetByte(GpsDirectory.TagAltitudeRef, out byte altRef) && altRef == 1) ? -altitude.ToDouble() : altitude.ToDouble(),
                    yaw = gps.TryGetRational(GpsDirectory.TagImgDirection, out Rational direction) ? direction.ToDouble() : 0.0
                };
                if (directories.OfType<ExifSubIfdDirectory>().FirstOrDefault()?.TryGetDateTime(ExifDirectoryBase.TagDateTimeOriginal, out DateTime taken) == true)
                    position.time = taken;
                return true;
            }
            catch (Exception ex)
            {
                log.Error("Ignoring {0} reading EXIF of {1}. {2}", ex.GetType(), fileName, ex.Message);
                return false;
            }
        }
    }
}
