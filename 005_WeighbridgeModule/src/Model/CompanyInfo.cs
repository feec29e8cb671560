/*
 * Holds a company name and a logo file name as a serializable pair of plain properties, each
 * backed by its own field and set without checks.
 */
using Newtonsoft.Json;
using System;

namespace WeighbridgeModule.Model
{
    [Serializable]
    class CompanyInfo
    {
        private string m_companyName;
        public string CompanyName
        {
            get { return m_companyName; }
            set { m_companyName = value; }
        }

        private string m_logoFilename;
        public string LogoFilename
        {
            get { return m_logoFilename; }
            set { m_logoFilename = value; }
        }
    }
}
