using System;

namespace CyteNor.Core.DateAndTimeTools
{
    /// <summary>
    /// Classe regroupant des outils de manipulation des dates
    /// </summary>
    public class DateTimeTools
    {
        /// <summary>
        /// Retourne le dernier jour du mois à partir d'un mois et d'une année
        /// </summary>
        /// <param name="mois"></param>
        /// <param name="annee"></param>
        /// <returns></returns>
        public static DateTime GetDernierJourDuMois(int mois, int annee)
        {
            // DaysInMonth throws ArgumentOutOfRangeException when the month is outside 1 to 12 or
            // the year is outside 1 to 9999.
            int nombreDeJoursDuMois = System.DateTime.DaysInMonth(annee, mois);
            // The time is set to 23:00:00, not the end of the day. A moment later that evening is
            // still after the returned value.
            return new DateTime(annee, mois, nombreDeJoursDuMois, 23, 0, 0, 0);
        }
    }
}
