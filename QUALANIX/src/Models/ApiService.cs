/*
 * Holds a target API URL string together with its parameters as a JSON object.
 */
using System;
using System.Web;
using Newtonsoft.Json.Linq;

namespace QUALANIX.Models
{
    public class ApiService {

        public String apiurl
        {
            get;set;
        }

        public JObject apiparam
        {
            get;set;
        }



    }
}
