/*
 * Declares the per-type rules that tag allocation relies on: register size, alignment, available
 * functions and bitmasks for each data type, plus a search for a free address among occupied
 * ranges.
 */
using Modbus.Application.Services.Tags;
using System.Collections.Generic;
using TargetParser;

namespace Modbus.Application.Services.Interfaces.Tags
{
    internal interface ITagConfigurationService
    {
        string DefaultDataType { get; }
        TagFunction DefaultFunction(string type);

        /// <summary>
        /// Initialize supplies the register limit and the tag component definitions, which
        /// MaxRegisters and the type queries draw on.
        /// </summary>
        void Initialize(int maxRegisters, List<Component> tagComponents);

        IList<string> GetAvailableDataTypes();
        IList<TagFunction> GetAvailableFunctions(string type);

        string GetTypeId(string type);
        int GetRegisterSize(string type);

        int GetAlignment(string type);
        int AlignAddress(int address, int alignment);

        /// <summary>
        /// Occupied ranges are start and size pairs, and size and alignment come from
        /// GetRegisterSize and GetAlignment for the tag's type.
        /// </summary>
        int FindNextFreeAddress(List<(int start, int size)> occupiedRanges, int fromAddress, int size, int alignment);
        int MaxRegisters { get; }

        IDictionary<string, string> GetBitmask(string type);

        void Reset();
        bool? GetIsSwitchableAsInput(string functionEnumValue);
        FunctionMode? GetFunctionMode(string functionName);
    }
}
