/*
 * Enables or disables each LogCat category from the settings array, matched by position.
 */
namespace App.Serialization
{
	using Core;
	using System;

	public class LogCategorySetup
	{
		public LogCategorySetup()
		{
		}

		public static void ApplyLogCategories()
		{
			LogCat[] array = ( LogCat[] ) Enum.GetValues( typeof( LogCat ) );
			// Does nothing when the array is missing or its length differs from the enum count.
			if ( Globals.GetSettings().GsLogCategories != null && array.Length == Globals.GetSettings().GsLogCategories.Length )
			{
				for ( int i = 0; i < array.Length; i++ )
				{
					Globals.SetLogCategoryEnabled( array[ i ], Globals.GetSettings().GsLogCategories[ i ] );
				}
			}
		}
	}
}
