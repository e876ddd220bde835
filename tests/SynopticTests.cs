using System.Collections.Generic;
using NorroVia.Utils;
using NorroVia.ViewModels;
using Xunit;

namespace Tests
{
    /// <summary>The synoptic's groups, functions and layout; what touches WPF cannot run here.</summary>
    public class SynopticTests
    {
        [Fact]
        public void RenamingAGroupRetitlesItsWindow()
        {
            // The group window binds its Title to the group's name view-model by the path "Title".
            GroupNameViewModel group = GroupNameManager.GetGroupName(3);
            List<string> raised = new List<string>();
            group.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
            group.Name = "Stage left";
            Assert.Contains("Title", raised);
            Assert.Contains("Stage left", (string)typeof(GroupNameViewModel).GetProperty("Title")?.GetValue(group));
        }
    }
}
