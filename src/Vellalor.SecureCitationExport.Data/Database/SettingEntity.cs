namespace Vellalor.SecureCitationExport.Data.Database
{
    /// <summary>
    /// Column names shared by the entity settings tables (see <see cref="IEntitySetting"/>).
    /// </summary>
    public static class SettingEntity
    {
        public const string ValuesColumnName = nameof(IEntitySetting.Values);

        public const string NamedSecretsColumnName = nameof(IEntitySetting.NamedSecrets);
    }
}
