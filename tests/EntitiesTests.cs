/*
 * Checks the entity library's collection helpers on two kinds of link lists: ManyToMany links to
 * NamedItem tags, and PrimitiveItem wrappers of strings. The plain tags and strings are added as
 * they are, so they convert to the link type. The tests expect Ensure to skip an item already
 * there, Contains to find a match, EnsureNone to remove one, and Set to replace the whole content.
 */
using System.Collections.Generic;
using System.Linq;
using TELLAVEL.Entities;
using TELLAVEL.Entities.Interfaces;
using Xunit;

namespace Tests
{
	public class EntitiesTests
	{
		class Tag : NamedItem<int> { }
		class Owner { }

		[Fact]
		public void ManyToMany_collection_adds_ensures_sets_and_finds_references()
		{
			var a = new Tag { Id = 1, Name = "a" };
			var b = new Tag { Id = 2, Name = "b" };
			ICollection<ManyToMany<Owner, Tag>> tags = new List<ManyToMany<Owner, Tag>>();

			tags.Add(a);
			// Ensure matches by Id. This tag has a's Id, so the list checked below still holds
			// only a and b, and no entry named "same id".
			tags.Ensure(new Tag { Id = 1, Name = "same id" });
			tags.Ensure(b);

			Assert.Equal(new[] { a, b }, tags.Get().ToArray());
			// Only the Id is given here, so the match cannot come from the name.
			Assert.True(tags.Contains(new Tag { Id = 2 }));
			tags.EnsureNone(a);
			Assert.False(tags.Contains(a));
			tags.Set(new[] { a });
			Assert.Equal(new[] { a }, tags.Get().ToArray());
		}

		[Fact]
		public void PrimitiveItem_collection_adds_ensures_sets_and_finds_values()
		{
			ICollection<PrimitiveItem<Owner, string>> values = new List<PrimitiveItem<Owner, string>>();

			values.Add("x");
			values.Ensure("x");
			values.Ensure("y");

			Assert.Equal(new[] { "x", "y" }, values.Get().ToArray());
			Assert.True(values.Contains("y"));
			values.Set(new[] { "z" });
			Assert.False(values.Contains("x"));
			Assert.Equal(new[] { "z" }, values.Get().ToArray());
		}
	}
}
