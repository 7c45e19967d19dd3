/*
 * Declares managed views of COM objects for a questionnaire model, so .NET code can call them
 * without any managed implementation. The questionnaire accepts and returns XML, questions and
 * modalities return XML, and the modality and question collections support adding, removing and
 * enumerating items. Each interface binds to a COM interface through its Guid, and each class
 * binds to a creatable COM class through its Guid. Creating a class with new therefore has COM
 * build the object, and every call is forwarded to it. Strings cross as BSTRs.
 */
namespace BraroVex
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// The declaration order of members fixes the COM vtable slots of this dual interface, and the
    /// DispIds fix late-bound dispatch. Reordering members or changing a DispId sends calls to the
    /// wrong COM method.
    /// </summary>
    [ComImport()]
    [Guid("0661D46C-TALVAVAN8-4642-83DC-219886C9B073")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible)]
    public interface IModality
    {
        
        /// <summary>
        /// The returned BSTR is copied into a managed string and freed by the interop marshaler.
        /// </summary>
        [DispId(6)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string ToXML();
        
        /// <summary>
        /// The language id goes to COM as a plain 32-bit integer and is not checked here.
        /// </summary>
        [DispId(11)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetShortCaption([In()] int lLanguageID);
        
        /// <summary>
        /// Both arguments are input only, and the caption string is marshaled as a BSTR.
        /// </summary>
        [DispId(12)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetLocalizedShortCaption([In()] int lLanguageID, [In(), MarshalAs(UnmanagedType.BStr)] string strCaption);
    }
    
    [ComImport()]
    [Guid("6D8AAA40-D316-4A70-B3D7-E27D266A4D51")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible)]
    public interface IQuestion
    {
        
        /// <summary>
        /// Returns the raw 32-bit integer from COM; nothing converts it to bool here.
        /// </summary>
        [DispId(11)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int HasModalities();
        
        [DispId(13)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string ToXML();
    }
    
    [ComImport()]
    [Guid("FEEC1928-2109-4DD7-9334-423A90FB1A67")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible)]
    public interface IQuestionnaire
    {
        
        /// <summary>
        /// The XML string goes to COM as a BSTR, and the 16-bit result comes back unconverted, so
        /// the caller must interpret it.
        /// </summary>
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        short FromXML([In(), MarshalAs(UnmanagedType.BStr)] string strXML);
        
        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string ToXML();
    }
    
    /// <summary>
    /// Inheriting IEnumerable lets foreach walk the collection, which goes through the DispId -4
    /// member below.
    /// </summary>
    [ComImport()]
    [Guid("AC84939E-B5F9-4309-A3AC-7CA96110DBA4")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible)]
    public interface IModalities : IEnumerable
    {
        
        /// <summary>
        /// The modality goes to COM as an interface pointer.
        /// </summary>
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Add([In(), MarshalAs(UnmanagedType.Interface)] Modality pVal);
        
        /// <summary>
        /// Returns the removed item as an interface pointer. The index goes to COM unchanged and is
        /// not range-checked in managed code.
        /// </summary>
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Modality Remove([In()] int n);
        
        /// <summary>
        /// DispId -4 is DISPID_NEWENUM. The custom marshaler wraps the IEnumVARIANT that COM
        /// returns as an IEnumerator. The new modifier hides IEnumerable.GetEnumerator so that this
        /// marshaling is used.
        /// </summary>
        [DispId(-4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler" +
            ", CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11" +
            "d50a3a")]
        new IEnumerator GetEnumerator();
    }
    
    /// <summary>
    /// Mirrors IModalities for questions: the same slot order, DispIds and enumeration rules apply.
    /// </summary>
    [ComImport()]
    [Guid("F435D24D-0D60-4D55-8EB7-34E447393B95")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible)]
    public interface IQuestions : IEnumerable
    {
        
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Add([In(), MarshalAs(UnmanagedType.Interface)] Question pVal);
        
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Question Remove([In()] int n);
        
        /// <summary>
        /// Like the modality collection, foreach reaches the COM enumerator through DISPID_NEWENUM
        /// and the custom marshaler.
        /// </summary>
        [DispId(-4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler" +
            ", CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11" +
            "d50a3a")]
        new IEnumerator GetEnumerator();
    }
    
    /// <summary>
    /// The Guid here is the COM class id used when new ModalityClass() creates the object.
    /// ClassInterfaceType.None stops a class interface from being generated, so callers reach the
    /// object only through the listed interfaces.
    /// </summary>
    [ComImport()]
    [Guid("25A5CF42-EC2B-4BFE-BDA9-0F0F0D4AD27B")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class ModalityClass : IModality, Modality
    {
        
        /// <summary>
        /// The class repeats each interface member as extern with the same DispId, so a call made
        /// through a class reference still goes to COM.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(6)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string ToXML();
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(11)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetShortCaption([In()] int lLanguageID);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(12)]
        public virtual extern void SetLocalizedShortCaption([In()] int lLanguageID, [In(), MarshalAs(UnmanagedType.BStr)] string strCaption);
    }
    
    /// <summary>
    /// A creatable COM class for a question, built from its class id when constructed with new.
    /// </summary>
    [ComImport()]
    [Guid("368E5064-78F3-4C81-9FB2-73599A272BA9")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class QuestionClass : IQuestion, Question
    {
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(11)]
        public virtual extern int HasModalities();
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(13)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string ToXML();
    }
    
    /// <summary>
    /// A creatable COM class for the questionnaire, whose extern members forward XML in and out
    /// through COM.
    /// </summary>
    [ComImport()]
    [Guid("488F4F3E-D00B-4288-87AD-7F918AD7E0AF")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class QuestionnaireClass : IQuestionnaire, Questionnaire
    {
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        public virtual extern short FromXML([In(), MarshalAs(UnmanagedType.BStr)] string strXML);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string ToXML();
    }
    
    /// <summary>
    /// Listing IEnumerable again makes foreach on a class reference use the COM enumerator.
    /// </summary>
    [ComImport()]
    [Guid("D5C20358-8EA0-4C11-9AE8-76F233B4E684")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class ModalitiesClass : IModalities, Modalities, IEnumerable
    {
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        public virtual extern void Add([In(), MarshalAs(UnmanagedType.Interface)] Modality pVal);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern Modality Remove([In()] int n);
        
        /// <summary>
        /// Uses the same DISPID_NEWENUM marshaling as the interface declaration, so foreach on the
        /// class gets the COM enumeration.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler" +
            ", CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11" +
            "d50a3a")]
        public virtual extern IEnumerator GetEnumerator();
    }
    
    /// <summary>
    /// A creatable COM collection of questions, shaped like ModalitiesClass.
    /// </summary>
    [ComImport()]
    [Guid("B69A7391-5AC5-4BDF-8717-45B402FC32C1")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class QuestionsClass : IQuestions, Questions, IEnumerable
    {
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        public virtual extern void Add([In(), MarshalAs(UnmanagedType.Interface)] Question pVal);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern Question Remove([In()] int n);
        
        /// <summary>
        /// Enumeration here also wraps the COM IEnumVARIANT as an IEnumerator.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler" +
            ", CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11" +
            "d50a3a")]
        public virtual extern IEnumerator GetEnumerator();
    }
}
