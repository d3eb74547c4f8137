/*
 * Event raised by AdContents when an ad item's texture becomes available.
 */
namespace Ads
{
	public class AdContentMessage
	{
		public AdContents.AdContentItem Content;

		public AdContentMessage(AdContents.AdContentItem item)
		{
			Content = item;
		}
	}
}
