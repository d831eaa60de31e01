namespace GALTAVEX.msg
{
    /// <summary>
    /// Unit types as numbered in the multicast configuration sentences.
    /// </summary>
    public enum SYSTEM_TYPE
    {
        CD402CU, JB70D1, JB70D2, CU_M001, ESN100, ESN200_JB, ESN200_DISP, SL1200_SB, JB70SD21_SA, SD21_SB, RPTR1, RPTR2, EML1, EML2
    }

    /// <summary>
    /// Multicast groups, in the order of Types.GetGroupTypes.
    /// </summary>
    public enum GROUP_TYPE
    {
        MISC, TGTD, SATD, NAVD, VDRD, RCOM, TIME, PROP, BAM1, BAM2, CAM1, CAM2, SRP
    }
}
