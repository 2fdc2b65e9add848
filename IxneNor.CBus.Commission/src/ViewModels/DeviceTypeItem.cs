/*
 * Pairs a display name with the CreateNetworkType value it selects.
 */
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.ViewModels;

public record DeviceTypeItem(string Name, CreateNetworkType CreateType);
