/*
 * Checks value types and helpers of the object library, one fact at a time. The subjects are
 * expression trees built with operators, date arithmetic, memberwise copy controlled by an
 * inclusion collection, connection strings, ranges, inclusion collections, filtered views and
 * schedules. Each fact builds its inputs locally, so no state is shared between facts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MisaZo.Enums;
using MisaZo.Helpers;
using MisaZo.Objects;
using MisaZo.Types;
using MisaZo.Types.Expression;
using Xunit;

namespace Tests
{
	public class ObjectsTests
	{
		[Fact]
		public void Expression_built_with_operators_clones_compares_and_prints()
		{
			var price = new Property(new NamedParameter("order"), "Price");
			// C# gives + higher precedence than >, so the tree is Greater(Add(price, 2), 10).
			var expression = price + new Literal<int>(2) > new Literal<int>(10);

			var clone = expression.Clone();

			Assert.IsType<Greater>(expression);
			Assert.IsType<Add>(((Greater)expression).Left);
			Assert.NotSame(expression, clone);
			// Equality and hash code follow the tree's structure: the clone equals the original,
			// while changing the literal 2 to 3 breaks equality.
			Assert.Equal(expression, clone);
			Assert.Equal(expression.GetHashCode(), clone.GetHashCode());
			Assert.NotEqual(expression, price + new Literal<int>(3) > new Literal<int>(10));
			Assert.Equal("order.Price + 2 > 10", expression.ToString());
		}

		[Fact]
		public void Date_arithmetic_keeps_month_ends_and_leap_days()
		{
			var leapDay = new Date(2024, 2, 29);

			Assert.Equal(new Date(2024, 3, 1), leapDay + new DaySpan(1));
			// Adding months clamps to the last valid day. For example, 29 Feb 2024 plus 12 months
			// gives 28 Feb 2025, and 31 Jan 2024 plus one month gives 29 Feb.
			Assert.Equal(new Date(2025, 2, 28), leapDay.AddMonths(12));
			Assert.Equal(new Date(2024, 2, 29), new Date(2024, 1, 31).AddMonths(1));
			Assert.Equal(new Date(2023, 2, 28), new Date(2023, 3, 31).AddMonths(-1));
			// 2024 is a leap year, so the span from 1 Jan 2024 to 1 Jan 2025 is 366 days.
			Assert.Equal(366, (new Date(2025, 1, 1) - new Date(2024, 1, 1)).Days);
			Assert.Equal(DayOfWeek.Thursday, leapDay.DayOfWeek);
			Assert.Equal(new DateTime(2024, 2, 29), (DateTime)leapDay);
		}

		class Copied
		{
			public string Name;
			public int Number;
			public Dictionary<string, int> Counts;
		}

		[Fact]
		public void CloneHelper_copies_the_included_fields_and_a_new_dictionary()
		{
			var source = new Copied { Name = "a", Number = 7, Counts = new Dictionary<string, int> { ["x"] = 1 } };
			var dest = new Copied { Name = "b", Number = 1 };

			// AllExceptExcluded with Number copies every field except Number, so dest keeps 1. The
			// dictionary arrives as a new instance with equal contents.
			CloneHelper.MemberwiseCopy(source, dest, fields: new InclusionCollection<string>(InclusionMode.AllExceptExcluded, nameof(Copied.Number)));

			Assert.Equal("a", dest.Name);
			Assert.Equal(1, dest.Number);
			Assert.NotSame(source.Counts, dest.Counts);
			Assert.Equal(source.Counts, dest.Counts);

			var onlyNumber = new Copied();
			// An inclusion collection built from names alone copies only those fields, so Name
			// stays null.
			CloneHelper<Copied>.MemberwiseCopy(source, onlyNumber, fields: new InclusionCollection<string>(nameof(Copied.Number)));
			Assert.Equal(7, onlyNumber.Number);
			Assert.Null(onlyNumber.Name);
		}

		[Fact]
		public void ConnectionString_equality_and_clone()
		{
			var cs = new ConnectionString { Server = "srv", Database = "db", AuthType = DatabaseAuthType.DBLogin, Username = "sa", Password = "p" };

			var clone = cs.Clone();

			Assert.NotSame(cs, clone);
			Assert.Equal(cs, clone);
			Assert.Equal(cs.GetHashCode(), clone.GetHashCode());
			clone.Database = "other";
			Assert.NotEqual(cs, clone);
			Assert.Equal("srv.db (sa)", cs.ToString());
		}

		[Fact]
		public void Range_contains_its_bounds_and_shifts()
		{
			var range = new Range<int>(2, 5);

			Assert.True(range.Contains(2) && range.Contains(5));
			Assert.False(range.Contains(6));
			// Adding 1 shifts both ends, and the length is the distance between them: 5 - 2 = 3.
			Assert.Equal(new Range<int>(3, 6), range + 1);
			Assert.Equal(3, range.GetLength());
		}

		[Fact]
		public void InclusionCollection_operators_follow_its_mode()
		{
			var only = new InclusionCollection<string>("a") + "b";
			// In AllExceptExcluded mode the list holds exclusions, so adding b removes it from the
			// list and leaves a.
			var except = new InclusionCollection<string>(InclusionMode.AllExceptExcluded, "a", "b") + "b";

			Assert.Equal(new[] { "a", "b" }, only.List.OrderBy(x => x));
			Assert.Equal(new[] { "a" }, except.List);
			Assert.Equal(new InclusionCollection<string>("a"), only - "b");
			// The same list compares unequal when the modes differ.
			Assert.NotEqual(new InclusionCollection<string>(InclusionMode.AllExceptExcluded, "a"), new InclusionCollection<string>("a"));
		}

		[Fact]
		public void FilteredSubSet_is_a_live_view_of_its_collection()
		{
			var all = new List<int> { 1, 2, 3, 4 };
			// The view has no copy of its own: adding 6 to the list shows through the view, and
			// Add and Remove on the view change the underlying list.
			var even = new FilteredSubSet<int>(all, x => x % 2 == 0, x => { }, (x, y) => x == y);

			all.Add(6);
			even.Add(8);
			even.Remove(2);

			Assert.Equal(new[] { 4, 6, 8 }, even.ToArray());
			Assert.Equal(new[] { 1, 3, 4, 6, 8 }, all);

			// SingleItem gives the first matching element, which is 4 now that 2 has been removed.
			var firstEven = FilteredSubSet<int>.SingleItem(all, x => x % 2 == 0, x => { });
			Assert.Equal(4, firstEven.Value);
		}

		[Fact]
		public void Schedule_copy_is_equal_and_independent()
		{
			var schedule = new Schedule { Day = new Schedule.Frequency<int>(1, new Range<int>(1, 5)) };
			schedule.Time.Ranges.Add(new Range<TimeSpan>(TimeSpan.FromHours(8), TimeSpan.FromHours(9)));

			// The copy constructor must copy the Ranges lists as well, so adding to the copy's Day
			// ranges leaves the original with one range.
			var copy = new Schedule(schedule);

			Assert.Equal(schedule, copy);
			copy.Day.Ranges.Add(new Range<int>(10, 11));
			Assert.NotEqual(schedule, copy);
			Assert.Single(schedule.Day.Ranges);
		}
	}
}
