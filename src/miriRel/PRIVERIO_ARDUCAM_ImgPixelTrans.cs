using System;

namespace miriRel
{
	/// <summary>
	/// Turns a pixel of the ARDUCAM's 1920x1080 frame into a ground position. The camera looks
	/// straight down from acqPosition.alt metres above flat ground with the top of the frame
	/// towards acqPosition.yaw; pixels are square, so the horizontal field of view sets the scale.
	/// </summary>
	public class PRIVERIO_ARDUCAM_ImgPixelTrans
	{
		public const double ImageWidth = 1920.0;
		public const double ImageHeight = 1080.0;
		public const double HorizontalFOV = 62.2;	// degrees
		const double EarthRadius = 6378137.0;		// metres, WGS84 equator

		public taldalixPosition TranslatePixelToPosition(taldalixImagePosition acqPosition, double targetX, double targetY)
		{
			// ground metres covered by one pixel
			double metresPerPixel = 2.0 * acqPosition.alt * Math.Tan(HorizontalFOV / 2.0 * Math.PI / 180.0) / ImageWidth;
			double right = (targetX - ImageWidth / 2.0) * metresPerPixel;
			double forward = (ImageHeight / 2.0 - targetY) * metresPerPixel;

			double yaw = acqPosition.yaw * Math.PI / 180.0;
			double north = forward * Math.Cos(yaw) - right * Math.Sin(yaw);
			double east = forward * Math.Sin(yaw) + right * Math.Cos(yaw);

			double lat = acqPosition.lat + north / EarthRadius * 180.0 / Math.PI;
			double lon = acqPosition.lon + east / (EarthRadius * Math.Cos(acqPosition.lat * Math.PI / 180.0)) * 180.0 / Math.PI;
			// the target stands on the ground, acqPosition.alt below the camera
			return new taldalixPosition(lat, lon, 0.0);
		}
	}
}
