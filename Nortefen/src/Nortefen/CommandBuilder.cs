/*
 * Builds a command as a JSON string. Each Add method stores one field and returns the same builder
 * so calls can chain, and Get copies the fields into a CommandObject and serializes it.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Nortefen
{
  public class CommandBuilder
  {
    private String actionType;
    private String deviceId;
    private String serviceId;
    private String[] characteristicIds;
    private String[] args;
    private String data;

    public CommandBuilder AddactionType(String actionType)
    {
      this.actionType = actionType;
      return this;
    }

    public CommandBuilder AddDeviceId(String deviceId)
    {
      this.deviceId = deviceId;
      return this;
    }
    public CommandBuilder AddServiceId(String serviceId)
    {
      this.serviceId = serviceId;
      return this;
    }

    public CommandBuilder AddCharIds(String[] charIds)
    {
      characteristicIds = charIds;
      return this;
    }

    public CommandBuilder AddData(byte[] buf)
    {
      // Bytes are carried as Base64 text; for example, bytes 1, 2, 3 become "AQID".
      data = Convert.ToBase64String(buf);
      return this;
    }

    public CommandBuilder AddArgs(String[] args)
    {
      this.args = args;
      return this;
    }

    public String Get()
    {
      CommandObject obj = new CommandObject();
      obj.actionType = actionType;
      obj.deviceId = deviceId;
      obj.serviceId = serviceId;
      obj.characteristicIds = characteristicIds;
      obj.args = args;
      obj.data = data;

      JsonSerializerOptions options = new JsonSerializerOptions();
      // Fields that were never set are left out of the JSON rather than written as null.
      options.IgnoreNullValues = true;
      return JsonSerializer.Serialize(obj, options);
    }
  }
}
