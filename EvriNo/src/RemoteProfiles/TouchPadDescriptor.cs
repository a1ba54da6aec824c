/*
 * Remote-profile touch pad control that reports its own type and ignores any data passed to it.
 */
using System;

namespace EvriNo.RemoteProfiles
{
    public class TouchPadDescriptor : ControlDescriptor
    {
        public override Type GetControlType()
        {
            return typeof(TouchPadDescriptor);
        }

        public override void SetData(DataSourceDataWrapper data)
        {

        }
    }
}
