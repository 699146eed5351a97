/*
 * Describes one named, typed activity parameter and builds protobuf Parameter values carrying its
 * name. Only string and bool overloads exist.
 */
using Brimeto.Callarel.Activities;

namespace Brimeto.Rw.GedoScan2.Cloud.CallarelUploadService.Internal;

public record ExecutionParameter(string Name, bool Required, ParameterType Type)
{
    public Parameter Create(string value)
    {
        return new()
        {
            Name = Name,
            StringValue = value
        };
    }


    public Parameter Create(bool value)
    {
        return new()
        {
            Name = Name,
            BoolValue = value
        };
    }
}
