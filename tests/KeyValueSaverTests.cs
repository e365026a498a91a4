/*
 * Checks that a value saved by one KeyValueSaver is read back by a fresh instance, and that an
 * unknown key yields the given default.
 */
using BrideZo_DRM_Viewer;
using System;
using Xunit;

namespace Tests
{
    public class KeyValueSaverTests
    {
        [Fact]
        public void RememberedAnswerIsReadBackAndUnknownKeyGivesDefault()
        {
            var key = "Enter Email " + Guid.NewGuid();
            new KeyValueSaver().SaveSetting(key, "reader@example.com");

            Assert.Equal("reader@example.com", new KeyValueSaver().ReadSetting(key, ""));
            Assert.Equal("none", new KeyValueSaver().ReadSetting("unknown " + key, "none"));
        }
    }
}
