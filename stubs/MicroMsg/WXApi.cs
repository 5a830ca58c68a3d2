// Stand-in for the WeChat SDK (MicroMsg.Sdk): a device without WeChat; registering works, nothing is shared.
namespace MicroMsg.Sdk
{
	public interface IWXAPI
	{
		bool RegisterApp(string appId);
		bool IsWXAppInstalled();
	}

	public static class WXApiFactory
	{
		public static IWXAPI CreateWXAPI(string appId)
		{
			return new NoWeChat();
		}

		class NoWeChat : IWXAPI
		{
			public bool RegisterApp(string appId)
			{
				return true;
			}

			public bool IsWXAppInstalled()
			{
				return false;
			}
		}
	}
}
