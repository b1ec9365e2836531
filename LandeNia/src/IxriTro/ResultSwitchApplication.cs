/*
 * Carries SwitchApplication's outcome. Status stays Failed unless the server reports success; the
 * other fields are copied from its reply.
 */
namespace IxriTro
{
	/// <summary>
	/// WebAPI 監視対象のアプリケーションの切替
	/// </summary>
	public class ResultSwitchApplication
	{
		public ApiStatus Status { get; set; } = ApiStatus.Failed;
		public string DeveloperKey { get; set; }
		public string ApplicationID { get; set; }
		public string ApplicationName { get; set; }
		public string Subscription { get; set; }
	}
}
