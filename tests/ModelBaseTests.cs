/*
 * Tests ModelBase through a small subclass whose Message getter supplies a default and whose
 * setter passes a callback. Reads return the default until a value is set, and PropertyChanged
 * fires before the callback.
 */
using System.Collections.Generic;
using BelsaRen.Binder;
using Xunit;

namespace BelsaRen.Tests
{
    public class ModelBaseTests
    {
        private class Model : ModelBase
        {
            public readonly List<string> Calls = new List<string>();

            public string Message
            {
                get => GetValue(() => "default");
                // The callback reads Message, so its log entry proves the new value is stored
                // before the callback runs.
                set => SetValue(value, () => Calls.Add("changed " + Message));
            }
        }

        [Fact]
        public void ValuesAreKeyedByPropertyAndNotifyBeforeTheCallback()
        {
            var model = new Model();
            model.PropertyChanged += (_, e) => model.Calls.Add("notified " + e.PropertyName);
            Assert.Equal("default", model.Message);

            model.Message = "downloading";

            Assert.Equal("downloading", model.Message);
            Assert.Equal(new[] { "notified Message", "changed downloading" }, model.Calls);
        }
    }
}
