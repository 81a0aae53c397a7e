namespace Nortaza.Gateway.EnOcean
{
    /// <summary>
    /// EnOcean manufacturer ID.
    /// </summary>
    /// <remarks>
    /// 0x000: Illegal value (maximum 11 bit value used if it is assigned by EnOcean GmbH code base FW)
    /// 0x7FF: General multiuser ID
    /// 0x7F8-0x7FE: Reserved for future multiuser IDs
    /// 0x0D8-0x7F7: Not assigned
    /// </remarks>
    public enum Manufacturer
    {
        /// <summary>
        /// Negative members can never come from an 11-bit manufacturer ID. NotAvailable (0x270F)
        /// also lies above 0x7FF. When cast to ushort for a register, Undefined becomes 0xFFFF and
        /// UnexpectedValue 0xFFFE.
        /// </summary>
        UnexpectedValue = -2,
        /// <summary>
        /// Manufacturer ID not yet received.
        /// </summary>
        Undefined = -1,
        /// <summary>
        /// Not available.
        /// </summary>
        NotAvailable = 0x270F,
        /// <summary>
        /// Unknown (0x00).
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Peha.
        /// </summary>
        Peha = 0x01,
        /// <summary>
        /// Thermokon.
        /// </summary>
        Thermokon = 0x02,
        /// <summary>
        /// Servodan.
        /// </summary>
        Servodan = 0x03,
        /// <summary>
        /// Echoflex Solutions.
        /// </summary>
        EchoFlexSolutions = 0x04,
        /// <summary>
        /// Omnio AG.
        /// </summary>
        OmnioAG = 0x05,
        /// <summary>
        /// Hardmeier electronics.
        /// </summary>
        Hardmeierelectronics = 0x06,
        /// <summary>
        /// Regulvar, Inc.
        /// </summary>
        RegulvarInc = 0x07,
        /// <summary>
        /// AdHoco Electronics.
        /// </summary>
        AdHocElectronics = 0x08,
        /// <summary>
        /// Distech Controls.
        /// </summary>
        DistechControls = 0x09,
        /// <summary>
        /// Kieback Peter.
        /// </summary>
        KiebackPeter = 0x0A,
        /// <summary>
        /// EnOcean.
        /// </summary>
        EnOceanGmbH = 0x0B,
        /// <summary>
        /// Probare.
        /// </summary>
        Probare_ViCOSGmbH = 0x0C,
        /// <summary>
        /// Eltako.
        /// </summary>
        Eltako = 0x0D,
        /// <summary>
        /// Leviton.
        /// </summary>
        Leviton = 0x0E,
        /// <summary>
        /// Honeywell.
        /// </summary>
        Honeywell = 0x0F,
        /// <summary>
        /// Spartan Peripheral Devices.
        /// </summary>
        SpartanPeripheralDevices = 0x10,
        /// <summary>
        /// Siemens.
        /// </summary>
        Siemens = 0x11,
        /// <summary>
        /// T.M.Arct.
        /// </summary>
        TMac = 0x12,
        /// <summary>
        /// Reliable Controls Corporation.
        /// </summary>
        ReliableControlsCorporation = 0x13,
        /// <summary>
        /// Elsner Elektronik.
        /// </summary>
        ElsnerElektronikGmbH = 0x14,
        /// <summary>
        /// Diehl Controls.
        /// </summary>
        DiehlControls = 0x15,
        /// <summary>
        /// BSC Computer.
        /// </summary>
        BSCComputer = 0x16,
        /// <summary>
        /// S+S Regeltechnik GmbH.
        /// </summary>
        SSRegeltechnikGmbH = 0x17,
        /// <summary>
        /// ZENO Controls.
        /// </summary>
        ZENOControls_LLC = 0x18,
        /// <summary>
        /// Intesis.
        /// </summary>
        IntesisSoftwareSL = 0x19,
        /// <summary>
        /// ViessmannWerke.
        /// </summary>
        Viessmann = 0x1A,
        LutuoTechnology = 0x1B,
        /// <summary>
        /// Schneider Electric.
        /// </summary>
        SchneiderElectric = 0x1C,
        /// <summary>
        /// Sauter.
        /// </summary>
        Sauter = 0x1D,
        BootUp = 0x1E,
        OsramSylvania = 0x1F,
        Unotech = 0x20,
        DeltaControlsInc = 0x21,
        UnitronicAG = 0x22,
        NanoSense = 0x23,
        TheS4Group = 0x24,
        MSRSolutionsGmbH = 0x25,
        GE = 0x26,
        Maico = 0x27,
        RuskinCompany = 0x28,
        MagnumEnergySolutions = 0x29,
        KMCControls = 0x2A,
        EcologixControls = 0x2B,
        Trio2Sys = 0x2C,
        AfrisoEuroIndex = 0x2D,
        /// <summary>
        /// 0x2E and 0x2F have no member. Casting such a number gives an unnamed enum value, not
        /// Unknown or UnexpectedValue.
        /// </summary>
        NECAccessTechnicaLtd = 0x30,
        ITECCorporation = 0x31,
        SIMICXCoLtd = 0x32,
        /// <summary>
        /// 0x33 has no member, and neither do 0x37 and 0x3D below.
        /// </summary>
        EUROtronicTechnologyGmbH = 0x34,
        ARTJapanCoLtd = 0x35,
        TIANSUAutomationControlSystemCoLtd = 0x36,
        GruppoGiordano_Ideaspa = 0x38,
        alphaEOSAG = 0x39,
        TAGtechnologies_France = 0x3A,
        Wattstopper = 0x3B,
        PressacCommunicationsLtd = 0x3C,
        GIGAconcept_France = 0x3E,
        SensortecAG_Switzerland = 0x3F,
        JaegerDirekt_Germany = 0x40,
        AirSystemComponentsInc_USA = 0x41,
        ERMINECorp = 0x42,
        SODAGmbH = 0x43,
        EKEAutomationOy = 0x44,
        HolterRegelarmaturenGmbHCOKG = 0x45,
        IDRF = 0x46,
        DEUTAControlsGmbH = 0x47,
        Ewattch = 0x48,
        MicropeltGmbH = 0x49,
        CaleffiSpa = 0x4A,
        DigitalConceptsGmbH = 0x4B,
        EmersonClimateTechnologies = 0x4C,
        ADEEelectronic = 0x4D,
        ALTECONsrl = 0x4E,
        NanjingPutianelecommunicationsCo = 0x4F,
        Terralux = 0x50,
        menred = 0x51,
        iEXERGYGmbH = 0x52,
        OventropGmbHCoKG = 0x53,
        BuildingAutomationProducts = 0x54,
        FunctionalDevices_Inc = 0x55,
        OGGA = 0x56,
        ithodaalderop = 0x57,
        Resol = 0x58,
        AdvancedDevices = 0x59,
        AutaniLLC = 0x5A,
        DrRiedelGmbH = 0x5B,
        HOPPEHoldingAG = 0x5C,
        SIEGENIAAUBIKG = 0x5D,
        ADEOServices = 0x5E,
        EiMSIG_EFPGmbH = 0x5F,
        VIMARSpa = 0x60,
        GlenDimplex = 0x61,
        PMDMGmbH = 0x62,
        HubbellLighting = 0x63,
        DebflexSA = 0x64,
        PerfactorySensorsystems = 0x65,
        WattyCorporation = 0x66,
        WAGOKontakttechnikGmbHCoKG = 0x67,
        KesselAG = 0x68,
        AugGmbHCoKG = 0x69,
        DECELECT = 0x6A,
        /// <summary>
        /// No member exists from 0x6C up to 0x7FE, so any such ID becomes an unnamed value of this
        /// enum.
        /// </summary>
        MSTIndustries = 0x6B,
        /// <summary>
        /// General multiuser ID.
        /// </summary>
        MultiuserManufacturerID = 0x7FF,
    }
}
