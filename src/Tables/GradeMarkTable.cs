/*
 * Builds a country-keyed table from an embedded CSV manifest and exposes the image paths that
 * match the publisher client's geo country code. Each row becomes a descriptor keyed by its
 * lowercased country code. The image list stays empty until the publisher client has initialized,
 * and a change notification is raised once initialization completes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using Launcher.Publisher;

namespace Launcher.Tables
{
    public class GradeMarkTable : TableBase<GradeMarkTable, string, GradeMarkDesc>, INotifyPropertyChanged
    {
        public GradeMarkTable() : base(GetManifestStream("LauncherGradeMarkTable.csv"))
        {
            // Tells bindings to re-read GradeMarkImages, because before initialization the getter
            // yields nothing.
            PublisherClient.InitializeDone += delegate { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(GradeMarkImages))); };
        }

        protected override (string, GradeMarkDesc) ReadLine(string[] line)
        {
            var desc = new GradeMarkDesc
            {
                Id = int.Parse(line[0]),
                IsoCountryCode = line[1].ToLower(),
                Images = line[2].Split(','),
            };

            return (desc.IsoCountryCode, desc);
        }

        private GradeMarkDesc GetDesc(string isoCountryCode)
        {
            return TryGet(isoCountryCode.ToLower(), out var desc) ? desc : null;
        }
        
        public IEnumerable<string> GradeMarkImages
        {
            get
            {
                if (PublisherClient.Status == ClientInitializeStatus.NotInitialized) yield break;
                
                var countryCode = PublisherClient.GeoCountryCode.ToLower();

                // Falls back to the row keyed by string.Empty when the country has no row, and
                // yields nothing if neither exists.
                var desc = GetDesc(countryCode) ?? GetDesc(string.Empty);

                if (desc is null) yield break;

                foreach (var imageFilename in desc.Images)
                {
                    // Each filename becomes a resource URI under the assembly's Resources folder.
                    yield return string.Format("pack://application:,,,/Launcher;component/Resources/{0}", imageFilename);
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
