/*
 * Builds SVL file objects that start with grid size 100 and a linework gestalt data source, using
 * NFF version 1.5 unless the caller asks for another version; gestalt validation always passes.
 */
using SVxConverter.NFF.Linework;
using SVxConverter.NFF.Types;
using SVxConverter.NFF.XML;

namespace SVxConverter.NFF
{
	public class TNFFSVLPavingFile : TNFFFile
	{
		internal override bool ValidateGestalt() { return true; }

		internal override void GuidableAlignmentEntityRegistered(TNFFGuidableAlignmentEntity Entity)
		{
			// Adds no behaviour of its own and just defers to the base file's handling.
			base.GuidableAlignmentEntityRegistered(Entity);
		}

		public static TNFFSVLPavingFile Create()
		{
			return Create(TNFFFileVersions.nffVersion1_5);
		}

		public static TNFFSVLPavingFile Create(TNFFFileVersions RequestedNFFFileVersion)
		{
			TNFFSVLPavingFile file = new TNFFSVLPavingFile()
			{
				NFFFileType = TNFFFileType.nffSVLFile,
				FileVersion = RequestedNFFFileVersion,
				GridSize = 100
			};
			file.Gestalt.DataTypeSource = TNFFGestaltDataTypeSource.gdtsLinework;
			return file;
		}
	}
}
