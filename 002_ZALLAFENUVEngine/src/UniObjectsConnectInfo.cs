/*
 * Carries connection settings into UniObjectsConnect; a Port of 0 skips the port.
 */
namespace ZALLAFEN.UV.Engine
{
	public class UniObjectsConnectInfo
	{
		public string Host { get; set; }
		public string Account { get; set; }
		public int Port { get; set; }
		public string User { get; set; }
		public string Password { get; set; }
	}
}
