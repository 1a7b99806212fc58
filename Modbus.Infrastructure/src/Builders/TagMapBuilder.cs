/*
 * Builds one page of register rows. Every address in the page gets a node, and each assigned tag
 * is placed on its start address along with its register size. The extra addresses that a
 * multi-register value occupies are left out of the result unless another tag starts there. All
 * nodes are created with the same injected services.
 */
using Modbus.Application.Services.Interfaces;
using Modbus.Application.Services.Interfaces.Tags;
using Modbus.Domain.ValueObjects;
using EditorModule.MessageSystem;
using Modbus.Infrastructure.Presentation.ViewModels;
using System.Collections.Generic;

namespace Modbus.Infrastructure.Presentation.Builders
{
    internal class TagMapBuilder : ITagMapBuilder
    {
        private readonly ITagService _tagService;
        private readonly IErrorChannel _errorChannel;
        private readonly ISessionStorageService _sessionStorageService;
        private readonly ILanguageServerService _languageServer;

        public
            TagMapBuilder(ITagService tagService, IErrorChannel errorChannel, ISessionStorageService sessionStorageService, ILanguageServerService languageServer)
        {
            _tagService = tagService;
            _errorChannel = errorChannel;
            _sessionStorageService = sessionStorageService;
            _languageServer = languageServer;
        }

        public List<RegisterTreeNode> BuildMap(IReadOnlyCollection<Tag> tags, int maxRegisters, int startAddress)
        {
            var fullPage = new RegisterTreeNode[maxRegisters];
            for (int i = 0; i < fullPage.Length; i++)
            {
                fullPage[i] = new RegisterTreeNode(_errorChannel, _tagService, _sessionStorageService, _languageServer) { AddressInt = i + startAddress };
            }

            // Holds the addresses covered by the second and later registers of multi-register
            // tags; rows at these addresses are left out at the end.
            var multiRegisterSubAddresses = new HashSet<int>(tags.Count);

            foreach (var tag in tags)
            {
                int size = _tagService.GetRegisterSize(tag.DataType);
                int offset = tag.AddressInt - startAddress;
                // A tag whose start address falls outside the page is skipped. If two tags start
                // at the same address, the later one in the collection overwrites the earlier.
                if (offset < fullPage.Length && offset >= 0)
                {
                    fullPage[offset].Tag = tag;
                    fullPage[offset].RegisterSize = size;
                    // Example: with startAddress 100 and maxRegisters 10, a tag at 104 of size 2
                    // marks 105 as taken, so 9 nodes are returned. A size of 1 or less marks
                    // nothing, and sub-addresses past the page end are not recorded.
                    for (int j = 1; j < size; j++)
                    {
                        if (offset + j < fullPage.Length)
                        {
                            multiRegisterSubAddresses.Add(tag.AddressInt + j);
                        }
                    }
                }
            }

            var treeData = new List<RegisterTreeNode>(fullPage.Length);
            for (int i = 0; i < fullPage.Length; i++)
            {
                var node = fullPage[i];
                // A node that holds its own tag is kept even when it lies inside another tag's
                // span.
                if (node.Tag is not null || !multiRegisterSubAddresses.Contains(node.AddressInt))
                {
                    treeData.Add(node);
                }
            }

            return treeData;
        }
    }
}
