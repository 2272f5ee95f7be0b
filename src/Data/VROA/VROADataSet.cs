using Common.Data.Aud.Audiometry;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.Data.VROA
{
	/// <summary>
	/// The data of a VRA test in a session: its audiogram curves and the test log, which are kept
	/// with the session.
	/// </summary>
	public class VROADataSet : AudiometryDataSet
	{
		public VROADataSet(TestId testId) : base(testId)
		{
		}

		/// <summary>
		/// The test log, a line each; the VROA test shares it with its log panel.
		/// </summary>
		public IObservableCollection<string> TestLogData { get; set; } = new AsyncObservableCollection<string>();
	}
}
