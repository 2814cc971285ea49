using System;
using System.Collections.Generic;
using System.ComponentModel;

using Launcher.Publisher;

namespace Launcher.Tables
{
	public class GradeMarkDesc
	{
		public int Id;
		public string IsoCountryCode = string.Empty;
		public string[] Images = Array.Empty<string>();

		public GradeMarkDesc() { }
	}

	public class GradeMarkTable : TableBase<GradeMarkTable, string, GradeMarkDesc>, INotifyPropertyChanged
	{

		public GradeMarkTable() : base(GetManifestStream("LauncherGradeMarkTable.csv"))
		{
			// Re-announces GradeMarkImages after publisher initialization, so bindings read it
			// again once the country code is known.
			PublisherClient.InitializeDone += (_, _) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.GradeMarkImages)));
		}

		protected override (string key, GradeMarkDesc val) ReadLine(string[] line)
		{
			// Keys are lowercased country codes. A duplicate code makes table loading throw.
			GradeMarkDesc desc = new()
			{
				Id = int.Parse(line[0]),
				IsoCountryCode = line[1].ToLower(),
				Images = line[2].Split(',')
			};
			return (desc.IsoCountryCode, desc);
		}

		private GradeMarkDesc? GetDesc(string isoCountryCode)
		{
			return !this.TryGet(isoCountryCode.ToLower(), out GradeMarkDesc desc) ? null : desc;
		}

		public IEnumerable<string> GradeMarkImages
		{
			get
			{
				// Yields nothing while the publisher status is unknown.
				if (PublisherClient.Status == PublisherStatus.Unknown)
					yield break;

				string isoCountryCode = PublisherClient.GeoCountryCode.ToLower();
				// Falls back to the row with an empty country code when the current country has no
				// row.
				var desc = this.GetDesc(isoCountryCode) ?? this.GetDesc(string.Empty);
				
				if (desc == null)
					yield break;

				foreach (string imageFilename in desc.Images)
				{
					// Each image becomes a pack URI under this assembly's Resources folder.
					yield return "pack://application:,,,/Launcher;component/Resources/" + imageFilename;
				}
			}
		}

		public event PropertyChangedEventHandler? PropertyChanged;
	}
}
