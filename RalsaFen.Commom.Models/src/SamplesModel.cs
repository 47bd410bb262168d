/*
 * Builds dynamic JSON objects that describe a sample request for a storage action, and fills in a
 * placeholder sample when one is absent. Both builders produce the same shape: outer routing
 * fields plus a nested sample carrying the secret key, container, storage type and document. A
 * switch on the action then sets the name, the verb and any action-specific fields.
 */
using Newtonsoft.Json;

namespace RalsaFen.Commom.Models
{
   public class SamplesModel
    {





        /// <summary>
        /// Copies container and storagetype as they are, so a null stays null in the outer object,
        /// while the nested storageType falls back to "mongodb".
        /// </summary>
        public dynamic GetSampleWz(dynamic cc,string action,string secretkey) 
        {

			// Parsing "{}" gives an empty JObject, and through dynamic binding new properties can
			// be added to it just by assigning them.
			dynamic sample = JsonConvert.DeserializeObject("{}");
			sample.container = cc.container;
			sample.application = "root";
			sample.storageType = cc.storagetype;
			sample.action = action;
			sample.root = true;
			sample.sample = JsonConvert.DeserializeObject("{}");
			sample.sample.secretkey = secretkey;
			sample.sample.container = cc.container;
			sample.sample.storageType = cc.storagetype ?? "mongodb";

			sample.sample.document = JsonConvert.DeserializeObject("{}");
			sample.verb = "POST";


			// An action not listed here leaves name unset and verb as POST; Delete and GetById add
			// a placeholder _id to the document.
			switch (action)
			{
				case "Insert":
					sample.name = "add";
					break;
				case "Update":
					sample.name = "update";
					break;
				case "Delete":
					sample.name = "delete";
					sample.verb = "DELETE";
					sample.sample.document._id = "key-value";
					break;
				case "GetById":
					sample.name = "getbyid";
					sample.sample.document._id = "key-value";
					break;
				case "Search":
					sample.name = "search";
					break;
                case "Aggregate":
					sample.name = "aggregate";
					// The document object is replaced by an empty string, so the group template
					// string carries the query for this action.
					sample.sample.document = "";
					sample.sample.group = "{$group:{_id:\"$XYZ-GROUP-FIELD\",total:{$sum:\"$XYZ-NUMERIC-FIELD\"}}}";
					break;
				case "Count":
					sample.name = "count";
					break;

			}

			return sample;


		}


        /// <summary>
        /// Calls ToString on container and storagetype, so a null in either fails at runtime
        /// instead of falling back to a default.
        /// </summary>
        public dynamic GetSample(dynamic cc, string action, string secretkey)
        {

            dynamic sample = JsonConvert.DeserializeObject("{}");
            sample.container = cc.container.ToString();
            sample.application = "root";
            sample.storageType = cc.storagetype.ToString();
            sample.action = action;
            sample.root = true;
            sample.sample = JsonConvert.DeserializeObject("{}");
            sample.sample.secretkey = secretkey;
            sample.sample.container = cc.container.ToString();
            sample.sample.storageType = cc.storagetype.ToString();

            sample.sample.document = JsonConvert.DeserializeObject("{}");
            sample.verb = "POST";

            switch (action)
            {
                case "Insert":
                    sample.name = "add";
                    break;
                case "Update":
                    sample.name = "update";
                    break;
                case "Delete":
                    sample.name = "delete";
                    sample.verb = "DELETE";
                    sample.sample.document._id = "key-value";
                    break;
                case "GetById":
                    sample.name = "getbyid";
                    sample.sample.document._id = "key-value";
                    break;
                case "Search":
                    sample.name = "search";
                    break;
                case "Aggregate":
                    sample.name = "aggregate";
                    sample.sample.document = "";
                    sample.sample.group = "{$group:{_id:\"$XYZ-GROUP-FIELD\",total:{$sum:\"$XYZ-NUMERIC-FIELD\"}}}";
                    break;
                case "Count":
                    sample.name = "count";
                    break;

            }

			return sample;


		}


        public dynamic CheckSample(dynamic edp)
        {

            bool validparam = true;


            // The catch covers a dynamic object with no sample member at all; that case, like a
            // null sample, leaves validparam true.
            try
            {
                if(edp.sample != null )
                {
                    validparam = false;
                }
            }
            catch
            {

            }

            if (validparam)
            {
				edp.sample = JsonConvert.DeserializeObject("{}");

				edp.sample.field = "value";

				edp.sample.field2 = "value2";

				edp.sample.fieldn = "valuen";
			}

			// The same edp is returned after being changed in place; an existing non-null sample
			// is left as it was.
			return edp;
		}
	}
}
