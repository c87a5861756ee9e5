/*
 * Passes mapping reads and writes from the client to a new Mapping object on each call. SetMapping
 * hands over the child tokens of the InputVars property, and that key is matched case-sensitively.
 */
using QUALANIX.Business;
using QUALANIX.Models;
using QUALANIX.WebInterface.WebAttribute;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QUALANIX.API
{
    [QualanixService]
    public class MappingService
    {
        [QualanixAPI]
        public Dictionary<string, object> GetMapping()
        {
            Mapping mapping = new Mapping();
            return mapping.GetMapping();
        }

        [QualanixAPI]
        public Boolean SetMapping(JObject postParams)
        {
            Mapping mapping = new Mapping();
            var mappingObj = postParams.GetValue("InputVars").ToList();
                       

            return mapping.SetMapping(mappingObj);
        }
    }
}
