/*
 * Root object written to the blacklist file; its entry list starts empty.
 */
using System.Collections.Generic;

namespace FlowHubCommon.Models;

public class BlackList
{
    public List<BlackListInfo> BlackListEntries { get; set; } = new();
}
