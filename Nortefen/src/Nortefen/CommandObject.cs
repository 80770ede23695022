/*
 * Gives the JSON shape of a command, and its property names are serialized unchanged as the field
 * names.
 */
using System;
using System.Text.Json.Serialization;

namespace Nortefen
{
  public class CommandObject
  {
    
    public String actionType { get; set; }

    public String deviceId { get; set; }
    public String serviceId { get; set; }
    public String[] characteristicIds { get; set; }
    public String[] args { get; set; }
    public String data { get; set; }
  }
}
