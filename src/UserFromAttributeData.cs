/*
 * Plain holder of three public strings, and printData does nothing.
 */
using UnityEngine;

public class UserFromAttributeData
{
    public string	fromCode;
    public string	fromParam;
    public string	fromAffiliate;

    public void printData()
    {
    }
}
