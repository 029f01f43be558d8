/*
 * Checks that ColorsDataXML.ConvertPropFromString reads three stored forms: a colour as a signed
 * ARGB integer, an R,G,B triple made opaque, or a known colour name. Anything else falls back to
 * Color.Transparent.
 */
using System;
using System.Drawing;
using Torrimex.Navsuite.Applications.Sounder;
using Xunit;

namespace Sounder.Tests.Rules
{
    public class ColorRulesTests
    {
        public ColorRulesTests()
        {
            TestEnvironment.Ensure();
        }

        [Fact]
        public void ConvertPropFromString_ReadsEachStoredForm()
        {
            // -65536 is the signed form of 0xFFFF0000, which is alpha 255 and red 255.
            Assert.Equal(unchecked((int)0xFFFF0000), ColorsDataXML.ConvertPropFromString("-65536").ToArgb());

            Color _rgb = ColorsDataXML.ConvertPropFromString("10,20,30");
            Assert.Equal(Color.FromArgb(255, 10, 20, 30).ToArgb(), _rgb.ToArgb());
            Assert.Equal(Color.Transparent, ColorsDataXML.ConvertPropFromString("10,x,30"));

            Color _named = ColorsDataXML.ConvertPropFromString("Red");
            Assert.True(_named.IsNamedColor);
            Assert.Equal(Color.Red.ToArgb(), _named.ToArgb());

            Assert.Equal(Color.Transparent, ColorsDataXML.ConvertPropFromString(""));
            // The parameter accepts DBNull as well as strings; DBNull, an empty string and hex
            // text all give Transparent.
            Assert.Equal(Color.Transparent, ColorsDataXML.ConvertPropFromString(DBNull.Value));
            Assert.Equal(Color.Transparent, ColorsDataXML.ConvertPropFromString("#FF0000"));
        }
    }
}
