/*
 * Checks Converter.ObjectFromXmlRpcText, which turns braced text into nested object arrays of
 * ints, booleans, doubles and quoted strings, and returns null for text it cannot read.
 */
using XmlRpcWrapper;
using Xunit;

namespace Tests.XmlRpcWrapper
{
    public class ConverterTests
    {
        [Fact]
        public void ReadsTheShapesOfTheAlarmPanelFile()
        {
            object[] setting = (object[])Converter.ObjectFromXmlRpcText("{{1,{1,0,false,2.5,\"Door north\"}}}");
            object[] flags = (object[])((object[])setting[0])[1];
            Assert.Equal(new object[] { 1, 0, false, 2.5, "Door north" }, flags);
            Assert.Equal(new object[] { 2, 551, true }, Converter.ObjectFromXmlRpcText("{2, 551, true}"));
            Assert.Empty((object[])Converter.ObjectFromXmlRpcText("{}"));
        }

        [Fact]
        public void TextItCannotReadGivesNull()
        {
            // The plug-in's handlers catch the NullReferenceException that follows and report the node.
            Assert.Null(Converter.ObjectFromXmlRpcText(""));
            // An unknown bare word, or a missing closing brace, also gives null rather than a
            // partial array.
            Assert.Null(Converter.ObjectFromXmlRpcText("{1,{true,maybe}}"));
            Assert.Null(Converter.ObjectFromXmlRpcText("{1,2"));
        }
    }
}
