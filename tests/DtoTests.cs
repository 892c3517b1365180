/*
 * Serializes a launch-parameters DTO with XmlSerializer, checks the XML it writes, then reads that
 * XML back into a new object. The element list shows that only the members set on this instance
 * are written, and that they come out in a fixed order that differs from the initializer's order.
 * The object read back keeps the set values, and members that were never set come back as null.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using ReceiverLaunchParametersDto;
using Xunit;
using Dto = ReceiverLaunchParametersDto.ReceiverLaunchParametersDto;

namespace Tests
{
    public class DtoTests
    {
        [Fact]
        public void WritesOnlySetMembersInOrderAndReadsThemBack()
        {
            // ClientName is an empty string and SpecialFolderRedirection is false, so the test
            // also checks that empty and false values are still written as elements rather than
            // dropped as unset.
            var dto = new Dto
            {
                ShareFileData = "share",
                ClientName = "",
                ColorDepth = ColorDepthTypeDto.Colors16,
                Display = DisplayTypeDto.Fullscreen,
                SpecialFolderRedirection = false,
                StartScd = 5,
            };
            var serializer = new XmlSerializer(typeof(Dto));
            var writer = new StringWriter();
            serializer.Serialize(writer, dto);

            var doc = new XmlDocument();
            doc.LoadXml(writer.ToString());
            Assert.Equal("launchparams", doc.DocumentElement.LocalName);
            Assert.Equal("http://obrotro.com/delivery-services/1-0/launchparams", doc.DocumentElement.NamespaceURI);
            // Each child element is flattened to name=text, so one comparison checks which
            // elements exist, their order, and the text written for the enums and the bool.
            var names = new System.Collections.Generic.List<string>();
            foreach (XmlElement e in doc.DocumentElement.ChildNodes)
            {
                names.Add(e.LocalName + "=" + e.InnerText);
            }
            // shareFileData comes last although it was set first, so the type, not the assignment
            // order, decides the element order; Colors16 is written as 16 and Fullscreen as
            // fullscreen.
            Assert.Equal(new[] { "clientName=", "colorDepth=16", "display=fullscreen", "specialFolderRedirection=false", "startSCD=5", "shareFileData=share" }, names);

            var back = (Dto)serializer.Deserialize(new StringReader(writer.ToString()));
            Assert.Equal(ColorDepthTypeDto.Colors16, back.ColorDepth);
            Assert.Equal(DisplayTypeDto.Fullscreen, back.Display);
            Assert.Equal(false, back.SpecialFolderRedirection);
            Assert.Equal(5L, back.StartScd);
            Assert.Equal("", back.ClientName);
            // DeviceId and AudioType were never set and had no element, so they read back as null.
            Assert.Null(back.DeviceId);
            Assert.Null(back.AudioType);
            Assert.Equal("share", ((IClientParameters)back).ShareFileData);
        }
    }
}
