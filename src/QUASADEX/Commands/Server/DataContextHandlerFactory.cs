/*
 * Parses a braced, comma-separated list of settings into Settings. Each setting adds one
 * DataContextSetting, in source order.
 */
using DORLERIA;
using Common;
using System.Collections.Generic;

namespace QUASADEX.Commands.Server
{
    [SyntaxSpecification(@"
        Setting = identifier ':' general-string . AddSetting($2, $0) . ;

        '{'
            Setting { ',' Setting }
        '}'
    ")]
    public class DataContextHandlerFactory : HttpHandlerFactory
	{
		public List<DataContextSetting> Settings = new List<DataContextSetting>();

		/// <summary>
		/// Each call appends a new entry, so a repeated name gives two entries and nothing is
		/// merged.
		/// </summary>
		private void AddSetting(string name, string value)
		{
			this.Settings.Add(new DataContextSetting
			{
				Name = name,
				Value = value
			});
		}
	}
}
