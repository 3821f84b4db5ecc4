/*
 * Exercises MisaZo's runtime code generation and reflection. It builds an IL method and runs it
 * through a delegate, and calls a base class's method past an override. It also routes an
 * interface proxy's calls through a hook, and gets and sets values by property name and dotted
 * path. Finally it lists the differences between two object graphs and evaluates a template
 * against an object. Small nested types serve as the targets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MisaZo;
using MisaZo.Helpers;
using MisaZo.PropertiesAccessors;
using MisaZo.Proxies;
using MisaZo.Types;
using Xunit;

namespace Tests
{
	public class MisaZoReflectionTests
	{
		[Fact]
		public void IL_built_method_with_a_branch_and_a_local_runs_through_its_delegate()
		{
			// The built method takes one int and returns one: it copies the argument to a local,
			// lowers it to 10 if it is greater, and returns it plus 1. So 3 gives 4, and 50
			// becomes 10 and gives 11.
			var m = new ILMethodTypedSyncReturn<int, int>("Clamp10");
			var local = m.DeclareLocal<int>();
			m.SetLocal(local, m.GetArgument0());
			m.If(m.GreaterThan(m.GetLocal(local), m.PrimitiveInt(10)), false, () => m.SetLocal(local, m.PrimitiveInt(10)));
			m.Return(m.Add(m.GetLocal(local), m.PrimitiveInt(1)));

			var clamp = m.CreateDelegate();

			Assert.Equal(4, clamp(3));
			Assert.Equal(11, clamp(50));
		}

		public class Shape { public virtual string Describe(string prefix) => prefix + "shape"; }
		public class Square : Shape { public override string Describe(string prefix) => prefix + "square"; }
		public delegate string DescribeDelegate(string prefix);

		[Fact]
		public void BaseBaseCaller_calls_the_base_class_method_not_the_override()
		{
			// Bound to a Square, yet the delegate runs Shape's Describe, so "a " gives "a shape"
			// rather than "a square".
			Assert.Equal("a shape", BaseBaseCaller<DescribeDelegate, Shape>.Init(new Square())("a "));
		}

		public interface ICounter
		{
			int Add(int value);
			string Name { get; }
		}

		class Counter : ICounter
		{
			public int Total;
			public int Add(int value) => Total += value;
			public string Name => "counter";
		}

		[Fact]
		public void Interface_proxy_calls_go_through_MethodCall_to_the_backer()
		{
			var backer = new Counter();
			var calls = new List<object>();
			// The hook receives the backer and an action that performs the real call; it records
			// the backer before running the action.
			var proxy = ProxyManager<ICounter>.GetProxy(backer, new ProxyOptions { MethodCall = (b, action) => { calls.Add(b); action(); } });

			Assert.Equal(5, proxy.Add(5));
			Assert.Equal(7, proxy.Add(2));
			Assert.Equal("counter", proxy.Name);
			Assert.Equal(7, backer.Total);
			// Three calls reached the hook: two Add calls and one Name read. The totals ran 5,
			// then 7.
			Assert.Equal(3, calls.Count);
			Assert.All(calls, c => Assert.Same(backer, c));
		}

		public class Address { public string City { get; set; } }
		public class Person { public string Name { get; set; } public Address Home { get; set; } public List<Address> Others { get; set; } }

		[Fact]
		public void Property_paths_get_and_set_through_the_accessors()
		{
			var person = new Person { Name = "a", Home = new Address { City = "Rome" } };
			var accessor = AccessorManager.GetAccessor(typeof(Person));

			accessor.SetValue(person, "Name", "b");
			Assert.Equal("b", accessor.GetValue(person, "Name"));
			Assert.Equal(new[] { "Home", "City" }, AccessorManager.GetParts("Home.City"));
			Assert.Equal("Rome", PropertyPathHelper.GetValue(person, "Home.City"));

			var recursive = RecursiveAccessor.GetByType(typeof(Person));
			recursive.GetAccessor("Home").SetValue(person.Home, "City", "Oslo");
			Assert.Equal("Oslo", person.Home.City);
			// "Item" is the name of List<T>'s indexer, so this path passes through a list element
			// to its City.
			Assert.Equal(typeof(string), recursive.GetPropertyInfo("Others.Item.City").PropertyType);
			// A path through a property that does not exist throws instead of returning null.
			Assert.Throws<ArgumentOutOfRangeException>(() => recursive.GetPropertyInfo("Home.Street"));
		}

		[Fact]
		public void ObjectComparer_lists_the_differences_of_two_graphs()
		{
			var first = new Person { Name = "a", Home = new Address { City = "Rome" }, Others = new List<Address> { new Address { City = "x" } } };
			var second = new Person { Name = "a", Home = new Address { City = "Oslo" }, Others = new List<Address> { new Address { City = "y" } } };
			var comparer = new ObjectComparer<Person>();

			var differences = comparer.CompareComplete(first, second).Select(d => d.ToString()).ToList();

			Assert.Contains("Home.City: Rome != Oslo", differences);
			// Exactly Home.City and the City of the Others element differ.
			Assert.Equal(2, differences.Count);
			Assert.False(comparer.Compare(first, second));
			second.Home.City = "Rome";
			second.Others[0].City = "x";
			Assert.True(comparer.Compare(first, second));

			// an object met a second time on the left is compared again where the right differs
			first.Others[0] = first.Home;
			second.Others[0].City = "Oslo";
			Assert.False(comparer.Compare(first, second));
		}

		[Fact]
		public void Template_is_evaluated_against_an_object()
		{
			var evaluator = new TemplateEvaluatorManager().GetEvaluator(typeof(Person), "{Home.City} and {Name}");

			Assert.Equal("Rome and a", evaluator(new Person { Name = "a", Home = new Address { City = "Rome" } }));
			// Plain text is accepted as a property path. The property's value here equals the
			// text, so either reading yields "Name".
			Assert.Equal("Name", new TemplateEvaluatorManager().GetTemplateOrPropertyPathEvaluator(typeof(Person), "Name")(new Person { Name = "Name" }));
		}
	}
}
