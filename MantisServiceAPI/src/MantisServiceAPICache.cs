using MantisLib;

namespace MantisServiceAPI
{
	/// <summary>
	/// What the tracker keeps for the life of the site: the log, the custom field labels and the
	/// SQL command timeout (seconds).
	/// </summary>
	public class MantisServiceAPICache
	{
		public int SqlCommandTimeout = 30;
		public DNLogManager_File LogManager;
		public MantisCustomLabelColl CustomLabels = new MantisCustomLabelColl();
	}
}
