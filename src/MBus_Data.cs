namespace MBus_Utility
{
    using System.Collections.Generic;

    /// <summary>
    /// Plain holders for the parts of a data record. The array members are references, so copying
    /// one of these structs shares its arrays.
    /// </summary>
    public struct _mbus_data_information_block
    {
        public byte dif;
        public byte[] dife;
        public int ndife;
    }

    public struct _mbus_value_information_block
    {
        public byte vif;
        public byte[] vife;
        public int nvife;
        public byte[] custom_vif;
    }

    public struct _mbus_data_record_header
    {
        public _mbus_data_information_block dib;
        public _mbus_value_information_block vib;
    }

    public struct _mbus_data_record
    {
        public _mbus_data_record_header drh;
        public byte[] data;
        public int data_len;
    }

    /// <summary>
    /// Copies of this struct share one LinkedList, so a change through one copy shows in all of
    /// them.
    /// </summary>
    public struct _mblock_data
    {
        public LinkedList<_mbus_data_record> mbus_data_record_LinkedList;
    }

    public struct _mbus_data_fixed
    {
        public byte[] id_bcd;
        public byte tx_cnt;
        public byte status;
        public byte cnt1_type;
        public byte cnt2_type;
        public byte[] cnt1_val;
        public byte[] cnt2_val;
    }
}
