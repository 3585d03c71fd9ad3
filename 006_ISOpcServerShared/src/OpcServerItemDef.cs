using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IS.OpcServerShared
{
    /// <summary>
    /// Data contract exchanged over WCF; every property is a DataMember, so renaming or retyping
    /// one changes the wire format for all clients. Value and Value_ToSave are object, so their
    /// runtime types must be known to the serializer.
    /// </summary>
    [DataContract]
    public class OpcServerItemDef
    {
        #region Fields

        /// <summary>Идентификатор тега в формате TID=ItemID=DataType</summary>
        [DataMember]
        public string ID { get; set; }

        /// <summary>Значение тега</summary>
        [DataMember]
        public object Value { get; set; }

        /// <summary>Идентификатор обработчика обратного вызова тега в OPC-сервере HDA</summary>
        [DataMember]
        public int Handle { get; set; }

        /// <summary>Качество значения тега</summary>
        [DataMember]
        public short Quality { get; set; }

        /// <summary>Права доступа для записи, которые клиент OPC-сервера HDA должен иметь для записи значения тега в 
        /// архив</summary>
        /// <remarks>Определено в интерфейсе OPCHDA спецификации API, описание с сайта: 
        /// <a href="http://www.opcfoundation.org/DownloadSearch.aspx?f=opc_1_20150624">Download + Search 
        /// Results</a>; глава "8.2.2.5 Constant Values"</remarks>
        [DataMember]
        public short Access { get; set; }

        /// <summary>Значение тега для сохранения в универсальном хранилище</summary>
        [DataMember]
        public object Value_ToSave { get; set; }
        #endregion
    }

    /// <summary>
    /// CollectionDataContract makes the list serialize as a plain sequence of items, with no extra
    /// wrapper members.
    /// </summary>
    [CollectionDataContract]
    public class OpcServerItemDefs : List<OpcServerItemDef> { }
}
