namespace Core
{
	using System.Text;

	/// <summary>
	/// Report of what failed during a loading process.
	/// </summary>
	public class LoadFailureReport
	{
		/// <summary>
		/// IDs of all bundles that failed.
		/// </summary>
		public string[] failedBundles;

		/// <summary>
		/// IDs of all scenes that couldn't be loaded.
		/// </summary>
		public string[] failedScenes;

		public string[] failedFiles;

		public string[] failedAssets;

		public LoadFailureReport()
		{
		}

		/// <summary>
		/// Lists only bundles and scenes, one per line. Null or empty arrays are skipped, so a
		/// report with no bundle or scene failures prints only the header line.
		/// </summary>
		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append( "Loading failed\n" );
			if ( this.failedBundles != null && this.failedBundles.Length > 0 )
			{
				stringBuilder.Append( "--Failed bundles--\n" );
				string[] array = this.failedBundles;
				for ( int i = 0; i < array.Length; i++ )
				{
					string value = array[ i ];
					// Adding the char appends a single newline.
					stringBuilder.Append( value + '\n' );
				}
			}
			if ( this.failedScenes != null && this.failedScenes.Length > 0 )
			{
				stringBuilder.Append( "--Failed scenes--\n" );
				string[] array2 = this.failedScenes;
				for ( int j = 0; j < array2.Length; j++ )
				{
					string value2 = array2[ j ];
					stringBuilder.Append( value2 + '\n' );
				}
			}
			return stringBuilder.ToString();
		}
	}
}
