using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Autodesk.Das.Shared.Models
{
    //no need for typeproperty converter. The data under arguments should already implement the jsonconverter
    [JsonConverter(typeof(ArgumentConverter))]
    public interface IArgument
    {
        void VerifyUrls(ISet<Uri> allowedUrlBaseSet);
    }
}
