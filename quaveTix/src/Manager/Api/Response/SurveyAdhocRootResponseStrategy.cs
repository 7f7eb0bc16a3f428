/*
 * Replaces all stored ad hoc survey roots with a freshly parsed list and reports success or
 * failure through WriteFinished. Old rows are deleted in one committed transaction before the new
 * list is added in an asynchronous write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Realms;
using quaveTix.Core;
using quaveTix.Models.survey;

namespace quaveTix.Manager.Api.Response
{
    public class SurveyAdhocRootResponseStrategy : ResponseStrategy
    {
        private IList<RSurveyAdhocRoot> dataList;

        public override String Data
        {
            set
            {
                dataList = JsonConvert.DeserializeObject<IList<RSurveyAdhocRoot>>(value,
                    new JsonSerializerSettings { Error = (sender, args) => { CanProceed = false; args.ErrorContext.Handled = false; } });
            }
        }

        public override async System.Threading.Tasks.Task SaveRealmData<TX>()
        {
            // The instance is obtained outside the try, so a failure here is not turned into a
            // SamResponse.
            Realm realm = DBManager.GetInstance();

            try
            {
                IQueryable<RSurveyAdhocRoot> entries = realm.All<RSurveyAdhocRoot>();
                // Only relations with a positive id and type "oneToMany" are cleared; other
                // relation rows survive the refresh.
                IQueryable<RSurveyAdhocRelation> entries2 = realm.All<RSurveyAdhocRelation>().Where(relation => relation.id > 0 && relation.type == "oneToMany");
                using (Transaction tr = realm.BeginWrite())
                {
                    // Both deletions share one transaction, so either both are committed or
                    // neither is.
                    realm.RemoveRange(entries);
                    realm.RemoveRange(entries2);
                    tr.Commit();
                }

                await realm.WriteAsync(tempRealm =>
                {
                    foreach (RSurveyAdhocRoot entry in dataList)
                    {
                        tempRealm.Add(entry);
                    }
                });
                // Success carries no ids and no message, unlike the measure strategies.
                WriteFinished?.Invoke(new SamResponse { Success = true });
            }
            catch (Realms.Exceptions.RealmInvalidTransactionException ex)
            {
                WriteFinished?.Invoke(new SamResponse { Success = false, Message = ex.Message });
            }
            catch (Realms.Exceptions.RealmException ex)
            {
                WriteFinished?.Invoke(new SamResponse { Success = false, Message = ex.Message });
            }
            catch (ArgumentException ex)
            {
                WriteFinished?.Invoke(new SamResponse { Success = false, Message = ex.Message });
            }
        }
    }
}
