/*
 * Prints a build number: an initial value plus the whole days from a base date to today,
 * zero-padded to a given width. A wrong argument count exits 1, an unparsable or out-of-range
 * value exits 2, and success exits 0.
 */
using System;
using System.Text;

namespace BuildVerCalc
{
    class Program
    {
        static int Main(string[] args)
        {
            if ((args == null) || (args.Length != 5))
            {
                Console.Error.WriteLine("BuildVerCalc: Build version calculator. By Jane Doe (janed)");
                Console.Error.WriteLine("Usage: BuildVerCalc <initial> <size> <year> <month> <day>");
                return 1;
            }
            try
            {
				long initial = long.Parse(args[0]);
				int size = int.Parse(args[1]);
                int year = int.Parse(args[2]);
                int month = int.Parse(args[3]);
                int day = int.Parse(args[4]);
                DateTime dBase = new DateTime(year, month, day);
                DateTime dToday = DateTime.Now.Date;
                TimeSpan span = dToday - dBase;
                // Both dates are at midnight, so this is a whole count; a base date after today
                // makes it negative.
                long days = (long)span.TotalDays;
                initial += days;
				// Builds a format of size zeros, always at least one: size 4 formats 42 as 0042,
				// while longer numbers print in full.
				StringBuilder sb = new StringBuilder("0");
				for (int i = 1; i < size; i++)
				{
					sb.Append("0");
				}
                Console.Out.Write(initial.ToString(sb.ToString()));
                return 0;
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentOutOfRangeException)
            {
                Console.Error.WriteLine("Error: Bad parameter. Check your command-line arguments.");
                return 2;
            }
        }
    }
}
