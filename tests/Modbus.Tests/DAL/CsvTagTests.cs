/*
 * Round-trips two tags through the slave and slave-device CSV serializers and checks that a row
 * with too few fields is skipped on import. The BYTE type registered for the tags supplies the
 * bits BIT0 and BIT3 that the bitmask rows are read against.
 */
using Modbus.DAL.Repositories;
using Modbus.DAL.Serialization;
using TargetParser;
using Xunit;

namespace Modbus.Tests.DAL;

public class CsvTagTests
{
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Export_then_import_gives_the_tags_back_and_skips_a_short_row(bool slave)
    {
        var targets = new TargetRepository();
        var id = Guid.NewGuid();
        targets.RegisterTags(id, [new XmlTargetParser().ParseComponent(RepositoryTests.ByteType)]);
        CsvTagSerializerBase csv = slave ? new SlaveCsvTagSerializer() : new SlaveDeviceCsvTagSerializer();
        var tags = RepositoryTests.Tags(slave, "0x10");

        // The appended row 5;INT;3 has only three fields and yields no tag, so only the two
        // exported tags come back.
        var back = csv.Import(csv.Export(tags) + "5;INT;3\n", targets.GetChannelsForTags(id)).ToList();

        Assert.Equal([1, 16], back.Select(t => t.AddressInt));
        Assert.True(tags[0].Equals(back[0], false));
        // The slave serializer reads the hex address 0x10 back as decimal 16, while the device
        // serializer keeps it as written.
        Assert.Equal(slave ? "16" : "0x10", back[1].AddressName);
        Assert.Equal(tags[1].Comment, back[1].Comment);
        Assert.Equal([(0, "BIT0", "b0", "bit zero"), (3, "BIT3", "b3", null)],
            back[1].Bitmasks.Select(b => (b.Index, b.Address, b.VariableRead, b.Comment)));
        Assert.True(back[1].UsingBitmask && back[1].CanUseBitmasks && !back[0].CanUseBitmasks);
        if (!slave)
            Assert.Equal([false, true], back.Select(t => t.IsEnabled));
    }
}
