using SVxConverter.NFF.Linework;
using SVxConverter.NFF.Types;
using SVxConverter.NFF.XML;
using System.Linq;


namespace SVxConverter.NFF
{
	public class TNFFSVDRoadingFile : TNFFFile
	{
		internal override bool ValidateGestalt() { return true; }

		internal void ValidateAlignmentHeaders()
		{
			for (int I = 0; I < GuidanceAlignments.Count; ++I)
			{

				// Scan alignments looking for profiles
				TNFFNamedGuidanceID profile = NamedGuidanceIDs.Locate(GuidanceAlignments[I].GuidanceID);
				// Only an alignment whose guidance ID is a profile alignment is flagged as a profile
				if (profile != null && profile.GuidanceAlignmentType == TNFFGuidanceAlignmentType.nffProfileAlignment)
				{
					GuidanceAlignments[I].HeaderFlags |= TNFFGuidanceHeaderFlags.nffGHFIsAProfile;
				}
				else
				{
					GuidanceAlignments[I].HeaderFlags &= (byte)(~TNFFGuidanceHeaderFlags.nffGHFIsAProfile);
				}

			}
		}

		internal override void GuidableAlignmentEntityRegistered(TNFFGuidableAlignmentEntity Entity) { }


		public static TNFFSVDRoadingFile Create()
		{
			TNFFSVDRoadingFile file = new TNFFSVDRoadingFile()
			{
				NFFFileType = TNFFFileType.nffSVDFile,
				FileVersion = TNFFFileVersions.nffVersion1_4,
				GridSize = 100
			};
			file.Gestalt.DataTypeSource = TNFFGestaltDataTypeSource.gdtsRoad;
			return file;
		}

		public override bool LoadFromFile(string Filename, OpenFileStreamFunc openFileFunc)
		{
			// Load the data from disk as normal
			bool Ok = base.LoadFromFile(Filename, openFileFunc);
			// If we loaded the file ok...
			if (Ok) ValidateAlignmentHeaders();
			// Return the processing result
			return Ok;
		}

		public override void SaveToFile(string Filename, TNFFFile.SaveInfo saveInfo, ref TNFFErrorStatus ErrorStatus)
		{
			// Loop through all alignments
			for (int I = 0; I < GuidanceAlignments.Count; ++I)
			{
				// Flag as a profile
				GuidanceAlignments[I].HeaderFlags |= TNFFGuidanceHeaderFlags.nffGHFIsAProfile;
			}
			// Now save as normal
			base.SaveToFile(Filename, saveInfo, ref ErrorStatus);
			// Make sure to reset our alignemnt headers afterward
			ValidateAlignmentHeaders();
		}

	}
}
