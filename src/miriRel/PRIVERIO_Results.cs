/*
 * Turns detector output into annotations. The PRIVERIO_Results file constructor parses one
 * detection per line into PRIVERIO_InfrastructureItem objects. UploadResults converts each item,
 * together with the position where the image was taken, into a taldalixInfrastructureAnnotation
 * and uploads it. For each item, ComputePosition scales the fractional box centre to pixels and
 * passes it to the camera pixel translator, while the detection class decides the annotation's
 * colour, infrastructure type and damage value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NLog;
using IxneMex.Mavlink;
namespace miriRel
{
	public class PRIVERIO_InfrastructureItem 
	{
		/// <summary>
		/// These are the class numbers as written in the first field of each results line; values
		/// outside 0 to 5 still parse and fall to the default branches below.
		/// </summary>
		public enum InfratructureClass : int 
		{
			UtilPole_UnDmg 	= 0,	
			UtilPole_Dmg 		= 1,	
			UtilPole_Ind 		= 2,	
			SubStat_UnDmg 	= 3,
			SubStat_Dmg 		= 4,
			SubStat_Ind 		= 5,
		};

		/// <summary>
		/// Name is built by the results parser, and the other fields are taken as written in the
		/// file, with the centre read as a fraction of the image size.
		/// </summary>
		public string 	Name;
		public InfratructureClass Class;
		public double		Center_X;
		public double		Center_Y;
		public double		Width;
		public double		Height;
		public double		Confidence;

		private Logger log = NLog.LogManager.GetCurrentClassLogger();


		override public string ToString() 
		{
			return string.Format("Class: {0} CenterXY: ({1},{2}) Height/Width:({3},{4}) Confidence:{5}", this.Class, this.Center_X, this.Center_Y, this.Height, this.Width, this.Confidence);
		}

		public taldalixPosition ComputePosition(taldalixImagePosition AcqPosition)
		{
			try 
			{
				// A null acquisition position, or any exception from the translator, gives null,
				// which GetAnnotation turns into a skipped item.
				if( AcqPosition == null )
				{
					log.Error("AcqPosition can not be null");
					return null;
				}

				// A centre of 0.5 maps to half of ImageWidth, and the translator then computes a
				// position from that pixel and AcqPosition.
				PRIVERIO_ARDUCAM_ImgPixelTrans pixel_translator = new PRIVERIO_ARDUCAM_ImgPixelTrans();

				// Convert from Ratio to X/Y
				double TargetX = Center_X * PRIVERIO_ARDUCAM_ImgPixelTrans.ImageWidth;
				double TargetY = Center_Y * PRIVERIO_ARDUCAM_ImgPixelTrans.ImageHeight;

				log.Info("Using ARDUCAM Image Translator for Target:({0},{1})", TargetX, TargetY);

				return pixel_translator.TranslatePixelToPosition(AcqPosition, TargetX, TargetY);
			}
			catch (Exception ex)
			{
				log.Error("Ignoring Unhandled {0} in ComputePosition. {1}", ex.GetType(), ex.Message);
				return null;
			}
		}

		public string GetAnnotationName() 
		{
			return this.Name;
		}
		public string GetAnnotationColor() 
		{
			// Undamaged classes give 00FF00, damaged ones FF0000, indeterminate ones FFFF00, and
			// any other value FFFFFF, all as hex RGB strings.
			switch( this.Class )
			{
				case InfratructureClass.UtilPole_UnDmg :
				case InfratructureClass.SubStat_UnDmg :
					return "00FF00";
				
				case InfratructureClass.UtilPole_Dmg :
				case InfratructureClass.SubStat_Dmg :
					return "FF0000";
				
				case InfratructureClass.UtilPole_Ind :
				case InfratructureClass.SubStat_Ind :
					return "FFFF00";

				default : 
					return "FFFFFF";
					
			}
		}
		public taldalixInfrastructureAnnotation GetAnnotation(taldalixImagePosition AcqPosition) 
		{
			taldalixPosition ComputedPosition = ComputePosition(AcqPosition);
			if( ComputedPosition == null ) 
			{
				log.Warn("GetAnnotation() failed to generate Position.");
				return null;
			}
			// A confidence of 0.876 becomes 87, because the cast truncates after scaling to
			// percent.
			taldalixInfrastructureAnnotation metadata = new taldalixInfrastructureAnnotation( ComputedPosition )
			{
				Name 						= this.GetAnnotationName() , 
				Color 					= this.GetAnnotationColor(),
				Confidence  		= (int)(this.Confidence * 100.0) 
			};
				
			switch( this.Class )
			{
				case InfratructureClass.UtilPole_UnDmg :
				case InfratructureClass.UtilPole_Dmg :
				case InfratructureClass.UtilPole_Ind :
					metadata.InfrastructureType = MAVLink.INFRASTRUCTURE_TYPES.UTILITY_POLE;
					break;
				
				case InfratructureClass.SubStat_Dmg :
				case InfratructureClass.SubStat_UnDmg :
				case InfratructureClass.SubStat_Ind :
					metadata.InfrastructureType = MAVLink.INFRASTRUCTURE_TYPES.SUBSTATION;
					break;
				
				default :
					metadata.InfrastructureType = MAVLink.INFRASTRUCTURE_TYPES.UNKNOWN;
					break;
			}

			// Damage is 0 for undamaged, 100 for damaged and 50 for indeterminate classes; an
			// unknown class also gets 50 through the shared default branch.
			switch( this.Class )
			{
				case InfratructureClass.UtilPole_UnDmg :
				case InfratructureClass.SubStat_UnDmg :
					metadata.Damage = 0;
					break;
				
				case InfratructureClass.UtilPole_Dmg :
				case InfratructureClass.SubStat_Dmg :
					metadata.Damage = 100;
					break;
				
				case InfratructureClass.UtilPole_Ind :
				case InfratructureClass.SubStat_Ind :
				default:
					metadata.Damage = 50;
					break;
			}

			return metadata;
		}
	} // end PRIVERIO_InfrastructureItem

	public class PRIVERIO_Results
	{

		/// <summary>
		/// Filled only by the file constructor; the parameterless constructor leaves it empty, so
		/// UploadResults returns at once.
		/// </summary>
		public List<PRIVERIO_InfrastructureItem> items;

		public PRIVERIO_Results()
		{
			items = new List<PRIVERIO_InfrastructureItem>();
		}

		public PRIVERIO_Results(FileInfo results_file)
		{
			// parse results file and build items
			string commGroupName = taldalixConfig.GetInstance().appConfig["CommGroup"];
			// Detections whose Center_Y is below this threshold are dropped; with the default of
			// 0, no detection with a nonnegative Center_Y is dropped.
			long MinInferenceTopPixel = taldalixConfig.GetInstance().GetConfigInteger("PRIVERIO_SkipDetects", 0);
			items = new List<PRIVERIO_InfrastructureItem>();
			// A missing file throws, and parse errors below also escape the constructor uncaught,
			// so callers get either every kept line or an exception.
			if( !results_file.Exists ) 
				throw new FileNotFoundException(results_file.FullName);
			
			using (StreamReader file = results_file.OpenText())
			{
				string line;
				// counter is the zero-based line index, including blank and comment lines, so the
				// detection on the third line of top.txt in comm group G is named G-top-2.
				int counter = 0;
				// Fields are split on single spaces in the order class, centre X, centre Y, width,
				// height and confidence; a line with fewer than six fields, or with doubled spaces
				// that yield empty pieces, throws.
				while ((line = file.ReadLine()) != null)
				{
					// trim whitespace from the beginning
					line = line.TrimStart(); 

						// skip empty lines
					if (line.Length > 0)
					{
						// skip lines starting with a hash,  they are comments
						if ( !line[0].Equals('#') )
						{
							// split the line by space delimeters
							string[] pieces = line.Split(" ");
							// build a structure to hold the lines pieces, which will now have more explicit names

							PRIVERIO_InfrastructureItem item = new PRIVERIO_InfrastructureItem()
							{
								Class = (PRIVERIO_InfrastructureItem.InfratructureClass)int.Parse(pieces[0]),
								Center_X = double.Parse(pieces[1]),
								Center_Y = double.Parse(pieces[2]),
								Width = double.Parse(pieces[3]),
								Height = double.Parse(pieces[4]),
								Confidence = double.Parse(pieces[5]),
								Name = string.Format("{0}-{1}-{2}",
									commGroupName,
									results_file.Name.Split(".")[0], // strip all the extension stuff, "top.txt" to "top"
									counter
								)
							};

							if( item.Center_Y < MinInferenceTopPixel) 
							{
								Logging.WriteWarn( string.Format("PRIVERIO_Results: Skipping detection near top of image.. ({0},{1})", item.Center_X, item.Center_Y) );
								// The counter is advanced here too because continue skips the
								// increment at the end of the loop, which keeps later item names
								// tied to their line index.
								counter++;
								continue;
							}

							items.Add(item);
						}
					}
					counter++; // tracking line number in the results file.  We used this number to disambiguate multiple obj classes per image
				} // end while data on line
			}
		}
		public void UploadResults( taldalixImagePosition AcqPosition ) 
		{
			if( items.Count == 0 ) 
			{
				Logging.WriteDebug("PRIVERIOSensor - UploadResults. No Items to Upload");
				return;
			}

			// upload annotations
			Logging.WriteInfo( string.Format("PRIVERIOSensor - UploadResults. Uploading {0} items at position {1}",items.Count, AcqPosition) );

			// Items whose position cannot be computed are skipped with a warning; an exception
			// from an upload is logged and rethrown, so items after it are not uploaded.
			foreach( var itm in items) 
			{
				try {
					taldalixInfrastructureAnnotation metadata = itm.GetAnnotation(AcqPosition);

					if( metadata != null ) {
						metadata.UploadAnnotation();
					}
					else {
						Logging.WriteWarn(string.Format("Skipping annotation upload for {0}", itm));
					}
				} catch (Exception ex) {
					Logging.WriteError(string.Format("Re-Throwing {0} in UploadResults(). {1} {2}",ex.GetType(), ex.Message, itm));
					throw;
				}
			}
		}
	} // end PRIVERIO_Results
}
