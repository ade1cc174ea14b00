/*
 * Reasons offered when a manager authorizes an operation (biz.Config.GetAllMotivos).
 */
using System.Collections.Generic;

namespace jalriren.biz.support
{
    public class MotivoBiz
    {
        public List<string> GetAll()
        {
            return jalriren.biz.Config.GetAllMotivos();
        }
    }
}
