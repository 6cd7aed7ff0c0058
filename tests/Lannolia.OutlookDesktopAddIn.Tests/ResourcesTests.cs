using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Lannolia.OutlookDesktopAddIn.Properties;
using Xunit;

namespace Lannolia.OutlookDesktopAddIn.Tests
{
    /// <summary>The add-in's strings and images in Properties.Resources load under the runtime the tests run on.</summary>
    public class ResourcesTests
    {
        [Fact]
        public void EveryStringResourceHasText()
        {
            var empty = typeof(Resources).GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
                .Where(p => p.PropertyType == typeof(string))
                .Where(p => string.IsNullOrEmpty((string)p.GetValue(null)))
                .Select(p => p.Name)
                .ToList();

            Assert.Empty(empty);
        }

        /// <summary>The two icons load as bitmaps; skipped (passes without asserting) where System.Drawing has no graphics library.</summary>
        [Fact]
        public void TheIconsLoadWhereSystemDrawingWorks()
        {
            try
            {
                new Bitmap(1, 1).Dispose();
            }
            catch (Exception exception) when (exception is TypeInitializationException || exception is DllNotFoundException)
            {
                return;
            }

            foreach (var icon in new[] { Resources.lannoliaIcon, Resources.lannoliaIconWhite })
            {
                Assert.NotNull(icon);
                Assert.True(icon.Width > 0 && icon.Height > 0);
            }
        }
    }
}
