/*
 * Declares an internal contract of members that return byte, short, int, long or double values,
 * take one value of those types, or take a byte array with two int arguments. The interface keeps
 * no state of its own.
 */
namespace Mivoza.Pdf.NetStandard
{
	internal interface Resource
	{
		byte ProcessXmlFile();
		byte AttachTreeNode();
		short PublishDirectory();
		int ToggleSelection();
		/// <summary>
		/// Getter-only properties, so nothing can assign these through this interface.
		/// </summary>
		int DisableForm { get; }
		int SelectConfig { get; }
		int ExtractDeployment();
		long ListResource();
		long AttachPath();
		double HideActivator();
		double SaveOptions();
		int SortPath(int lastVariable);
		void SaveEditor(int lastVariable);
		void ReplaceContext(int lastVariable);
		void InsertAction(int lastVariable);
		void DeleteDisk(long lastVariable);
		void NavigateCondition(double lastVariable);
		void UncheckProcess(double lastVariable);
		void SortActivator();
		void RemovePlugin();
		int DeployReference();
		void DisconnectOptions(int lastVariable);
		byte UnregisterDeployment();
		/// <summary>
		/// Takes a byte array plus two int arguments; the interface sets no range rule on them.
		/// </summary>
		void ViewAssistant(byte[] lastVariable, int valuesPosition, int variableCache);
		void SplitStore(byte lastVariable);
	}
}
