/*
 * Root object of the last-retrieved file: one entry per instrument name and type, with a timestamp
 * that defaults to construction time.
 */
using System;
using System.Collections.Generic;

namespace FlowHubCommon.Models;

public class LastRetrievedInfo
{
    public DateTime DateTime { get; set; } = DateTime.Now;
    public InstrumentTypes InstrumentType { get; set; }
    public string Name { get; set; } = "";
}

public class LastRetrieved
{
    public List<LastRetrievedInfo> LastRetrievedList { get; set; } = new();
}
