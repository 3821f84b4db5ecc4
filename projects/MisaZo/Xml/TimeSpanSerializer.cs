/*
 * Writes a TimeSpan as an optional minus sign followed by colon-separated days, hours, minutes,
 * seconds and ticks within the second. It parses that form back by recombining the parts into
 * total ticks.
 */
using System;
using System.Text.RegularExpressions;
using MisaZo.Helpers;

namespace MisaZo.Xml {
    public class TimeSpanSerializer : IXmlSpecialDeserializer, IXmlSpecialSerializer {
        private static readonly Regex _rgx = new Regex(
            RegexHelper.ZeroOrOne(RegexHelper.Group(RegexHelper.Text("-"), "Minus"))
            + RegexHelper.Group(RegexHelper.OneOrMore("\\d"), "Day")
            + RegexHelper.Text(":")
            + RegexHelper.Group(RegexHelper.OneOrMore("\\d"), "Hour")
            + RegexHelper.Text(":")
            + RegexHelper.Group(RegexHelper.OneOrMore("\\d"), "Minute")
            + RegexHelper.Text(":")
            + RegexHelper.Group(RegexHelper.OneOrMore("\\d"), "Second")
            + RegexHelper.Text(":")
            + RegexHelper.Group(RegexHelper.OneOrMore("\\d"), "Ticks")
        );

        public bool Serialize(XmlSerializer.Context context, object obj) {
            if (obj is TimeSpan ts) {
                // The sign is written once, and every part as its absolute value: for -1.5 s,
                // Ticks is -15000000, giving "-00:00:00:01:5000000".
                if (ts.Ticks < 0) context.Writer.WriteString("-");
                context.Writer.WriteString($"{Math.Abs(ts.Days):00}:{Math.Abs(ts.Hours):00}:{Math.Abs(ts.Minutes):00}:{Math.Abs(ts.Seconds):00}:{Math.Abs(ts.Ticks % (10000 * 1000)):0000000}");
                return true;
            }
            return false;
        }

        public bool Deserialize(XmlDeserializer.Context context, Type type, ref object result) {
            if (type == typeof(TimeSpan)) {
                string s = context.Reader.ReadContentAsString();
                // The pattern is unanchored; text with no match leaves the groups empty, and
                // long.Parse then throws a FormatException.
                var match = _rgx.Match(s);
                // For "-00:00:00:01:5000000": seconds is 1, ticks is 1 * 10000000 + 5000000 =
                // 15000000, and the sign makes it -15000000.
                int ticksCorrection = match.Groups["Minus"].Success ? -1 : 1;
                // Day counts wider than two digits, as written for spans of 100 days or more, are
                // accepted because each group takes one or more digits.
                long days = long.Parse(match.Groups["Day"].Value);
                long hours = days * 24 + long.Parse(match.Groups["Hour"].Value);
                long minutes = hours * 60 + long.Parse(match.Groups["Minute"].Value);
                long seconds = minutes * 60 + long.Parse(match.Groups["Second"].Value);
                long ticks = seconds * (10 * 1000 * 1000) + long.Parse(match.Groups["Ticks"].Value);
                TimeSpan ts = new TimeSpan(ticksCorrection * ticks);
                result = ts;
                return true;
            }
            return false;
        }
        public virtual void AfterDeserialize(XmlDeserializer.Context context, Type type, object result) { }
    }
}
