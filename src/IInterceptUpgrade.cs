/// <summary>
/// Told what a purchase granted, so the UI that started it can show it. Resource 0 is biomass and
/// 1 is coins; a production bonus of 1.25 is +25%.
/// </summary>
public interface IInterceptUpgrade {
    void NotifyIncome(int resourceId, double amount);

    void NotifyProductionBonus(string id, float amount);
}
