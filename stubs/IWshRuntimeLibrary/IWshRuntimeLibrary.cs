// Stand-in for the Windows Script Host's COM types (IWshRuntimeLibrary) that
// LandeNia.AgentUtil calls. There is no COM here: these are the called members only.
namespace IWshRuntimeLibrary
{
	public interface WshShell
	{
		object CreateShortcut(string pathLink);
	}

	public interface IWshShortcut
	{
		string TargetPath { get; set; }
		string Arguments { get; set; }
		string WorkingDirectory { get; set; }
		int WindowStyle { get; set; }
		string Description { get; set; }
		string IconLocation { get; set; }
		void Save();
	}
}
