/*
 * Pairs a data field with an availability flag; a new instance holds an empty field and starts as
 * available.
 */
using FlowHubCommon.Models;

namespace FlowHubGUI.Model;

/// <summary>
/// Class that represents the availability of a given data field.
/// If IsAvailable is false, it is already in the active box
/// </summary>
public class AvailableDataField
{
    public DataField DataField { get; set; } = new();
    public bool IsAvailable { get; set; } = true;
}
