// Stand-in for the suite's data classes (Common.Data.*): audiometry points, curves and data sets,
// and the sessions, clients and database that hold them (kept in memory).
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Data.Aud.Audiometry
{
	/// <summary>
	/// One threshold: the level at a frequency, with its masking level and status, and the
	/// unmasked threshold kept beside it.
	/// </summary>
	public class AudiometryDataPoint : PropertyChangeHelper
	{
		private int m_frequency;
		private int m_level;
		private int? m_maskingLevel;
		private AudStatus m_status;

		public int Frequency
		{
			get => m_frequency;
			set => SetProperty(value, ref m_frequency);
		}

		public int Level
		{
			get => m_level;
			set => SetProperty(value, ref m_level);
		}

		public int? MaskingLevel
		{
			get => m_maskingLevel;
			set => SetProperty(value, ref m_maskingLevel);
		}

		public AudStatus Status
		{
			get => m_status;
			set => SetProperty(value, ref m_status);
		}

		public int? UnmaskedLevel { get; set; }

		public AudStatus UnmaskedStatus { get; set; }

		public void SetThreshold(int level, AudStatus status, int? maskingLevel)
		{
			Level = level;
			Status = status;
			MaskingLevel = maskingLevel;
		}

		public void SetUnmaskedThreshold(int level, AudStatus status)
		{
			UnmaskedLevel = level;
			UnmaskedStatus = status;
		}

		public override string ToString() => $"{Frequency} Hz {Level} dB";
	}

	/// <summary>
	/// The transducer that a curve was measured with, and the ear.
	/// </summary>
	public class TransducerData
	{
		public TransducerData(ITransducer transducer, Earside earside)
		{
			Transducer = transducer;
			Earside = earside;
		}

		public ITransducer Transducer { get; }

		public Earside Earside { get; }
	}

	/// <summary>
	/// One audiogram curve: its points and how they were measured.
	/// </summary>
	public class AudiometryCurveData : ObservableCollection<AudiometryDataPoint>, IBaseAudiometryCurveData
	{
		public Earside Earside { get; set; }

		public AudioMode AudioMode { get; set; }

		public SignalType Signal { get; set; }

		public bool IsPulsed { get; set; }

		public ThresholdType ThresholdType { get; set; }

		public TransducerData TransducerData { get; set; }

		public bool IsAided { get; set; }

		public bool IsReadOnly { get; set; }

		/// <summary>
		/// Removes the point at the frequency and level; an unmasked point only, unless
		/// includeMasked lets a masked one go too.
		/// </summary>
		public bool Remove(int frequency, int level, bool includeMasked)
		{
			var point = this.FirstOrDefault(p => p.Frequency == frequency && p.Level == level && (includeMasked || p.MaskingLevel == null));
			return point != null && Remove(point);
		}

		/// <summary>
		/// A copy with copies of the points.
		/// </summary>
		public AudiometryCurveData Clone()
		{
			var clone = new AudiometryCurveData
			{
				Earside = Earside, AudioMode = AudioMode, Signal = Signal, IsPulsed = IsPulsed, ThresholdType = ThresholdType,
				TransducerData = TransducerData, IsAided = IsAided, IsReadOnly = IsReadOnly
			};
			foreach (var point in this)
			{
				var copy = new AudiometryDataPoint();
				CloneHelper.Copy(point, copy);
				clone.Add(copy);
			}
			return clone;
		}

		public override string ToString() => $"{Earside} {TransducerData?.Transducer?.Name}: {string.Join(", ", this)}";
	}

	/// <summary>
	/// The curves of one test in a session.
	/// </summary>
	public class AudiometryDataSet : ObservableCollection<AudiometryCurveData>, IDataSet
	{
		public AudiometryDataSet(TestId testId)
		{
			TestId = testId;
		}

		public TestId TestId { get; }

		/// <summary>
		/// The curve of that ear, audio mode, threshold type and aided state, measured with that
		/// transducer unless transducer is null.
		/// </summary>
		public AudiometryCurveData GetAudiogram(Earside earside, ITransducer transducer, AudioMode audioMode, ThresholdType thresholdType, bool isAided)
		{
			return this.FirstOrDefault(c => c.Earside == earside && c.AudioMode == audioMode && c.ThresholdType == thresholdType && c.IsAided == isAided
				&& (transducer == null || c.TransducerData?.Transducer == transducer));
		}

		/// <summary>
		/// A new empty curve; the caller fills it in and adds it.
		/// </summary>
		public AudiometryCurveData CreateCurve()
		{
			return new AudiometryCurveData();
		}
	}
}

namespace Common.Data
{
	/// <summary>
	/// A client's visit to one module.
	/// </summary>
	public class Session : ObservableCollection<IDataSet>, ISession
	{
		public Session(ModuleId moduleId, DateTime creationDate)
		{
			ModuleId = moduleId;
			CreationDate = creationDate;
		}

		public ModuleId ModuleId { get; }

		public DateTime CreationDate { get; }

		public override string ToString() => CreationDate.ToString("g");
	}

	public class Client : IClient
	{
		public string Name { get; set; }

		public IList<ISession> Sessions { get; } = new ObservableCollection<ISession>();
	}

	/// <summary>
	/// The clients, held in memory.
	/// </summary>
	public class Database : PropertyChangeHelper, IDatabase
	{
		private IClient m_selectedClient;

		public IList<IClient> Clients { get; } = new ObservableCollection<IClient>();

		public IClient SelectedClient
		{
			get => m_selectedClient;
			set => SetProperty(value, ref m_selectedClient);
		}
	}
}
