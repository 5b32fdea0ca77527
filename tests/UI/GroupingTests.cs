/*
 * Checks that AddRange on a collection of groupings splits Topic items by the bool property named
 * in the string, keeping input order within each group.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using ChatApp.CrossPlatform.Shared;
using Xunit;

namespace ChatApp.Tests.UI
{
	public class GroupingTests
	{
		[Fact]
		public void ItemsAreGroupedByTheNamedPropertyAndAnUnknownNameIsRefused()
		{
			var groups = new ObservableCollection<Grouping<bool, Topic>>();
			groups.AddRange(new[] { new Topic { Name = "a", IsPinned = true }, new Topic { Name = "b" }, new Topic { Name = "c", IsPinned = true } }, "IsPinned");

			Assert.Equal(new[] { "a", "c" }, groups.Single(g => g.Key).Select(t => t.Name));
			Assert.Equal(new[] { "b" }, groups.Single(g => !g.Key).Select(t => t.Name));

			// A property name that Topic lacks is refused with an ArgumentException.
			var error = Assert.Throws<ArgumentException>(() => groups.AddRange(new[] { new Topic() }, "Pinned"));
			Assert.Equal("Type 'Topic' does not have a property named 'Pinned'", error.Message);
			// The count of groups stays at two after the refused call.
			Assert.Equal(2, groups.Count);
		}
	}
}
