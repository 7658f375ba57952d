/*
 * One blacklisted sample id and when it was added; saving prunes on that time.
 */
using System;

namespace FlowHubCommon.Models;
public class BlackListInfo
{
    public DateTime DateAdded { get; set; } = DateTime.Now;
    public string Id { get; set; } = "";
}
