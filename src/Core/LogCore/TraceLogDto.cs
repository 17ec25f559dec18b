/*
 * Carries one log entry's date, version, content and origin as plain settable properties.
 */
using System;

namespace CyteNor.Core.LogCore
{
	public class TraceLogDto
	{
		public DateTime Date { get; set; }
		public string Version { get; set; }
		public string Contenu { get; set; }
		public LogOrigine Origine { get; set; }
	}
}
